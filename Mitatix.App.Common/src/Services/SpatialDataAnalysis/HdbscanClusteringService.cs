using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Services.SpatialDataAnalysis
{
    /// <summary>
    /// HDBSCAN: core distances from the minPoints-th nearest neighbour, mutual reachability
    /// distances, their minimum spanning tree, the single-linkage hierarchy condensed with
    /// minClusterSize, and the clusters of greatest stability (excess of mass).
    /// Labels: 0 is noise, the selected clusters are 1..n. Callers index arrays by label
    /// (ClusterReportCreatorSettingsStepDialogViewModel counts points per label), so every label
    /// is non-negative; noise becomes one more class there.
    /// </summary>
    public class HdbscanClusteringService : IHdbscanClusteringService
    {
        public HdbscanResult Run(double[][] dataset, int minPoints, int minClusterSize, bool cacheDistance, int maxDegreeOfParallelism, HdbscanDistanceFunction distanceFunction, HdbscanInitializationMethod initializationMethod)
        {
            var n = dataset.Length;
            if (n == 0)
                return new HdbscanResult { Labels = new int[0] };

            var options = new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism };
            Func<double[], double[], double> metric = Metric(distanceFunction);

            double[][] matrix = null;
            if (cacheDistance)
            {
                matrix = new double[n][];
                Parallel.For(0, n, options, i =>
                {
                    matrix[i] = new double[n];
                    for (var j = 0; j < n; j++)
                        matrix[i][j] = metric(dataset[i], dataset[j]);
                });
            }
            Func<int, int, double> distance = matrix != null
                ? (Func<int, int, double>)((i, j) => matrix[i][j])
                : (i, j) => metric(dataset[i], dataset[j]);

            // KNN, the only initialization: the core distance is the distance to the k-th nearest
            // neighbour, the point itself counting as the first. HdbscanClustering passes 0 for
            // small data sets; k below 1 is taken as 1 (core distance 0, so mutual reachability is
            // the plain distance) and k above n as n.
            var k = Math.Min(Math.Max(minPoints, 1), n);
            var core = new double[n];
            Parallel.For(0, n, options, i =>
            {
                var row = new double[n];
                for (var j = 0; j < n; j++)
                    row[j] = distance(i, j);
                Array.Sort(row);
                core[i] = row[k - 1];
            });

            var edges = MinimumSpanningTree(n, core, distance);
            var labels = Labels(n, edges, minClusterSize);
            return new HdbscanResult { Labels = labels };
        }

        /// <summary>
        /// Similarities (cosine, Pearson) are turned into distances as 1 - s. A vector with no
        /// direction (all zeros) or no spread (constant) has similarity 0 to every other.
        /// </summary>
        private static Func<double[], double[], double> Metric(HdbscanDistanceFunction distanceFunction)
        {
            switch (distanceFunction)
            {
                case HdbscanDistanceFunction.ManhattanDistance:
                    return (a, b) =>
                    {
                        double sum = 0;
                        for (var i = 0; i < a.Length; i++)
                            sum += Math.Abs(a[i] - b[i]);
                        return sum;
                    };
                case HdbscanDistanceFunction.SupremumDistance:
                    return (a, b) =>
                    {
                        double max = 0;
                        for (var i = 0; i < a.Length; i++)
                            max = Math.Max(max, Math.Abs(a[i] - b[i]));
                        return max;
                    };
                case HdbscanDistanceFunction.CosineSimilarity:
                    return (a, b) => 1 - Cosine(a, 0, b, 0);
                case HdbscanDistanceFunction.PearsonCorrelation:
                    // The cosine of the vectors less their means.
                    return (a, b) => 1 - Cosine(a, a.Average(), b, b.Average());
                default:
                    return (a, b) =>
                    {
                        double sum = 0;
                        for (var i = 0; i < a.Length; i++)
                            sum += (a[i] - b[i]) * (a[i] - b[i]);
                        return Math.Sqrt(sum);
                    };
            }
        }

        /// <summary>
        /// The cosine of the angle between a - shiftA and b - shiftB, within -1..1; 0 when either
        /// is all zeros.
        /// </summary>
        private static double Cosine(double[] a, double shiftA, double[] b, double shiftB)
        {
            double dot = 0, normA = 0, normB = 0;
            for (var i = 0; i < a.Length; i++)
            {
                var x = a[i] - shiftA;
                var y = b[i] - shiftB;
                dot += x * y;
                normA += x * x;
                normB += y * y;
            }
            if (normA == 0 || normB == 0)
                return 0;
            return Math.Max(-1, Math.Min(1, dot / Math.Sqrt(normA * normB)));
        }

        /// <summary>
        /// Prim's algorithm on the complete graph of mutual reachability distances
        /// max(core(a), core(b), d(a, b)); returns the n - 1 edges (a, b, weight).
        /// </summary>
        private static List<Tuple<int, int, double>> MinimumSpanningTree(int n, double[] core, Func<int, int, double> distance)
        {
            var edges = new List<Tuple<int, int, double>>(n - 1);
            var inTree = new bool[n];
            var best = Enumerable.Repeat(double.PositiveInfinity, n).ToArray();
            var from = new int[n];
            var current = 0;
            inTree[0] = true;
            for (var step = 1; step < n; step++)
            {
                var next = -1;
                for (var j = 0; j < n; j++)
                {
                    if (inTree[j]) continue;
                    var reach = Math.Max(Math.Max(core[current], core[j]), distance(current, j));
                    if (reach < best[j])
                    {
                        best[j] = reach;
                        from[j] = current;
                    }
                    if (next < 0 || best[j] < best[next])
                        next = j;
                }
                inTree[next] = true;
                edges.Add(Tuple.Create(from[next], next, best[next]));
                current = next;
            }
            return edges;
        }

        /// <summary>
        /// Builds the single-linkage hierarchy from the tree's edges, condenses it and labels each
        /// point with the stable cluster that holds it.
        /// </summary>
        private static int[] Labels(int n, List<Tuple<int, int, double>> edges, int minClusterSize)
        {
            // Hierarchy: nodes 0..n-1 are the points, node n + t joins two nodes at the t-th
            // smallest edge; the last node is the root.
            var nodes = 2 * n - 1;
            var left = new int[nodes];
            var right = new int[nodes];
            var height = new double[nodes];
            var size = new int[nodes];
            var parent = Enumerable.Range(0, nodes).ToArray();
            for (var i = 0; i < n; i++)
                size[i] = 1;
            Func<int, int> find = x =>
            {
                var top = x;
                while (parent[top] != top) top = parent[top];
                while (parent[x] != top) { var up = parent[x]; parent[x] = top; x = up; }
                return top;
            };
            var node = n;
            foreach (var edge in edges.OrderBy(e => e.Item3))
            {
                var a = find(edge.Item1);
                var b = find(edge.Item2);
                left[node] = a;
                right[node] = b;
                height[node] = edge.Item3;
                size[node] = size[a] + size[b];
                parent[a] = parent[b] = node;
                node++;
            }

            // Condensed tree, walked from the root with lambda = 1 / distance: a split where both
            // sides hold at least minClusterSize points gives two new clusters; otherwise the
            // smaller side's points fall out of the cluster, which goes on as the larger side.
            var clusterParent = new List<int> { -1 };
            var birth = new List<double> { 0 };
            var stability = new List<double> { 0 };
            var pointCluster = new int[n];
            var clusterOf = new int[nodes];
            var pending = new Stack<int>();
            pending.Push(nodes - 1);
            Action<int, int, double> fallOut = (top, cluster, lambda) =>
            {
                var stack = new Stack<int>();
                stack.Push(top);
                while (stack.Count > 0)
                {
                    var x = stack.Pop();
                    if (x < n)
                    {
                        pointCluster[x] = cluster;
                        stability[cluster] += Excess(lambda, birth[cluster], 1);
                    }
                    else
                    {
                        stack.Push(left[x]);
                        stack.Push(right[x]);
                    }
                }
            };
            while (pending.Count > 0)
            {
                var x = pending.Pop();
                var cluster = clusterOf[x];
                if (x < n)
                {
                    // A cluster of one point (minClusterSize below 2): it leaves as it is born.
                    fallOut(x, cluster, birth[cluster]);
                    continue;
                }
                var lambda = 1 / height[x];
                int l = left[x], r = right[x];
                bool bigLeft = size[l] >= minClusterSize, bigRight = size[r] >= minClusterSize;
                if (bigLeft && bigRight)
                {
                    foreach (var child in new[] { l, r })
                    {
                        clusterOf[child] = clusterParent.Count;
                        clusterParent.Add(cluster);
                        birth.Add(lambda);
                        stability.Add(0);
                        stability[cluster] += Excess(lambda, birth[cluster], size[child]);
                        pending.Push(child);
                    }
                }
                else
                {
                    if (bigLeft) { clusterOf[l] = cluster; pending.Push(l); }
                    else fallOut(l, cluster, lambda);
                    if (bigRight) { clusterOf[r] = cluster; pending.Push(r); }
                    else fallOut(r, cluster, lambda);
                }
            }

            // Selection by excess of mass: children come after their parent, so walking back
            // settles every child first. A cluster is kept when it is at least as stable as its
            // kept descendants together (a leaf always is). The root (all points) is not a candidate.
            var count = clusterParent.Count;
            var selected = new bool[count];
            var best = stability.ToArray();
            var childSum = new double[count];
            for (var c = count - 1; c > 0; c--)
            {
                if (stability[c] >= childSum[c])
                    selected[c] = true;
                else
                    best[c] = childSum[c];
                childSum[clusterParent[c]] += best[c];
            }

            // Top-down: a kept cluster's descendants are inside it; label it 1, 2, … in order.
            var label = new int[count];
            var next = 0;
            for (var c = 1; c < count; c++)
            {
                var above = label[clusterParent[c]];
                label[c] = above != 0 ? above : selected[c] ? ++next : 0;
            }
            return pointCluster.Select(c => label[c]).ToArray();
        }

        /// <summary>
        /// (lambda - birth) * points; equal lambdas (also both infinite, for distance 0) give 0.
        /// </summary>
        private static double Excess(double lambda, double birth, int points)
            => lambda == birth ? 0 : (lambda - birth) * points;
    }
}
