/*
 * Gives a project's unlocked used-mineral groups new, well-separated display colours and leaves
 * locked groups' colours as they are. Execute dispatches a started message, reads the minerals and
 * the project from the store, runs GetUniqueColours on a background task, and then dispatches
 * either success with the new list or failure with the exception. GetUniqueColours picks spaced
 * grid colours for single titles through GetBaseMinerals, retrying with smaller steps. It then
 * gives each hyphenated combination a blend of its parts, which GetRecommendedColor moves away
 * from colours already taken. The skipOver list collects locked and already chosen colours so that
 * later picks avoid them.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Mineral;
using DataTransferObjects = IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    /// <summary>
    /// Async store action. projectId selects the project whose groups are recoloured, and every
    /// dispatched message carries it.
    /// </summary>
    public class AutoAssignColours : AsyncAction<AppState>
    {
        public const string Type = "AutoAssignColours";
        private readonly string projectId;

        public AutoAssignColours(string projectId) : base(Type)
        {
            this.projectId = projectId;
        }

        /// <summary>
        /// Every exception from the lookup or the colour search is caught and dispatched as
        /// AutoAssignColoursFailure, so nothing is thrown back to the caller.
        /// </summary>
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new AutoAssignColoursStarted(projectId));

            try
            {
                var state = getState();
                var minerals = state.MineralState.Minerals;
                var mineralGroups = state.MineralState.MineralGroups;
                var project = AppStateSelectors.GetProject(getState(), projectId);

                var usedMinerals = project.SpectralClassification.EditableUsedMineralGroups.Object;

                // Task.Run keeps the heavy search off the calling thread; GetRecommendedColor
                // alone can scan 150³ candidate colours per combination group.
                var uniqueMinerals = await Task.Run(
                    () => AutoAssignColours.GetUniqueColours(usedMinerals,
                        minerals, mineralGroups));

                dispatch(new AutoAssignColoursSuccess(projectId, uniqueMinerals));
            }
            catch (Exception ex)
            {
                dispatch(new AutoAssignColoursFailure(projectId, ex));
            }
        }

        /// <summary>
        /// Returns the locked groups first and then the unlocked groups, each passed through
        /// OverrideColor. It throws when no base colours fit or when the output count differs from
        /// the input count.
        /// </summary>
        public static List<EditableUsedMineralGroupModel> GetUniqueColours(
            IEnumerable<EditableUsedMineralGroupModel> usedMineralGroups, IReadOnlyCollection<DataTransferObjects.Mineral> minerals, IReadOnlyCollection<DataTransferObjects.MineralGroup> mineralGroups)
        {
            var lockedGroups = usedMineralGroups.Where(x => x.Locked).ToList();

            var autoGroups = usedMineralGroups.Where(x => !x.Locked).ToList();

            // When every group is locked, the input order is kept and no colour search runs. An
            // empty input gives an empty list.
            if (autoGroups.Count == 0)
            {
                return lockedGroups;
            }

            var existingTitles = new List<string>();

            var newTitles = new List<string>();

            // First group combos in the minerals table
            foreach (var group in autoGroups)
            {
                // A title found in the minerals table gets its own base colour. Any other title is
                // split on '-', so "A-B" adds "A" and "B" as separate component titles. The same
                // component can be added more than once.
                if (minerals.FirstOrDefault(x => x.Title == group.Title) != null)
                {
                    newTitles.Add(group.Title);
                }
                else
                {
                    var decomposedGroup = group.Title.Split('-');
                    existingTitles.AddRange(decomposedGroup);
                }
            }

            existingTitles.Distinct().OrderBy(x => x);

            // rebalance existing and new titles
            var maxDecomposed = MaxDecomposedMinerals(existingTitles.Count + newTitles.Count);

            var difference = existingTitles.Count - maxDecomposed;

            var i = 0;
            while (maxDecomposed < existingTitles.Count)
            {
                var title = existingTitles.First();

                existingTitles.Remove(title);

                // The position uses integer division. With 10 new titles and a difference of 2,
                // the first moved title goes to index 0 and the second to 11 / 2 * 1 = 5.
                newTitles.Insert((newTitles.Count / difference * i), title);

                i++;
            }

            // Colours that generated base colours must keep clear of. The list starts with the
            // locked groups and later gains the first-pass bases.
            var skipOver = new List<IHaveColour>();

            skipOver.AddRange(lockedGroups.Select(x => x.Colour));

            // The cube root of the title count is roughly the number of grid steps per channel.
            // For 27 titles it is just under 3, so the increment is floor(255 / 2.999…) = 85.
            var baseSeperation = Math.Pow(newTitles.Count, 0.333333333);

            // iterate until we find base colors
            var increment = (int)Math.Floor(255 / baseSeperation);

            List<DataTransferObjects.Mineral> baseMinerals = null;

            var loop = 0;
            // GetBaseMinerals throws when the grid is too coarse to fit all titles. Each failure
            // shrinks the step by one, and the loop gives up once the step reaches 3 or after 16
            // failures. Its random tint also makes each retry differ.
            while (baseMinerals == null)
            {
                try
                {
                    baseMinerals = GetBaseMinerals(skipOver, newTitles, increment, 0);
                }
                catch
                {
                    loop++;
                    increment--;

                    if (increment <= 3 || loop > 15)
                    {
                        throw new Exception("Unable to find base mineral colours");
                    }
                }
            }

            skipOver.AddRange(baseMinerals);

            List<DataTransferObjects.Mineral> baseMinerals2 = null;

            loop = 0;
            // Second pass for component titles, run only if any remain. The grid is shifted by
            // half a step so its points fall between the first-pass points. It starts from the
            // step the first pass ended with.
            while (existingTitles.Count > 0 && baseMinerals2 == null)
            {
                try
                {
                    baseMinerals2 = GetBaseMinerals(skipOver, existingTitles, increment, increment / 2);
                }
                catch
                {
                    loop++;
                    increment--;

                    if (increment <= 3 || loop > 15)
                    {
                        throw new Exception("Unable to find base mineral colours");
                    }
                }
            }

            var allMinerals = new List<DataTransferObjects.Mineral>();

            allMinerals.AddRange(baseMinerals);

            if (baseMinerals2 != null)
                allMinerals.AddRange(baseMinerals2);

            // Locked groups are also added to the lookup pool, so that combinations can find their
            // colours by title.
            allMinerals.AddRange(lockedGroups.ToMinerals());

            // now find closest match for each group listed
            var newGroups = new List<EditableUsedMineralGroupModel>();

            var processed = new List<EditableUsedMineralGroupModel>();

            newGroups.AddRange(lockedGroups);

            // A group whose exact title has a colour takes it directly. The rest are handled only
            // after every directly coloured group is in newGroups, so they are pushed away from
            // all of those.
            foreach (var group in autoGroups)
            {
                var color = allMinerals.FirstOrDefault(x => x.Title == group.Title);

                if (color != null)
                {
                    newGroups.Add(group.OverrideColor(color));
                }
                else
                {
                    processed.Add(group);
                }
            }

            newGroups.ToMinerals();

            foreach (var group in processed)
            {
                // newGroups grows on each pass, so each later combination also steers clear of the
                // colours given to earlier ones.
                var blendedColor = GetBlendedColor(group, allMinerals);

                // now we find the closest color available

                var recommendedColor = GetRecommendedColor(blendedColor, newGroups);

                var newGroup = group.OverrideColor(recommendedColor);

                newGroups.Add(newGroup);
            }

            // are these valid with existing?
            if (newGroups.Count != usedMineralGroups.Count())
            {
                throw new Exception("Fix the code");
            }

            return newGroups;
        }

        /// <summary>
        /// Treats two groups as equal when their colours point in almost the same direction from
        /// baseColor. The direction is the arctangent of the red and green offsets each divided by
        /// the blue offset, and both angles must differ by less than 3 degrees. A 0/0 offset gives
        /// NaN, which makes Equals false.
        /// </summary>
        private class ColorGroupEqualityComparer : IEqualityComparer<EditableUsedMineralGroupModel>
        {
            private readonly IHaveColour baseColor;
            const double ANGLE = 3 * (Math.PI / 180d); // 3 degrees

            public ColorGroupEqualityComparer(IHaveColour baseColor)
            {
                this.baseColor = baseColor;
            }

            public bool Equals(EditableUsedMineralGroupModel b1, EditableUsedMineralGroupModel b2)
            {
                if (b2 == null && b1 == null)
                    return true;
                if (b1 == null || b2 == null)
                    return false;

                var r1Rad = Math.Atan((baseColor.R - b1.Colour.R) / ((double)baseColor.B - b1.Colour.B));
                var g1Rad = Math.Atan((baseColor.G - b1.Colour.G) / ((double)baseColor.B - b1.Colour.B));

                var r2Rad = Math.Atan((baseColor.R - b2.Colour.R) / ((double)baseColor.B - b2.Colour.B));
                var g2Rad = Math.Atan((baseColor.G - b2.Colour.G) / ((double)baseColor.B - b2.Colour.B));

                var rDelta = r1Rad - r2Rad;
                var gDelta = g1Rad - g2Rad;

                if (rDelta < -Math.PI)
                    rDelta += 2 * Math.PI;
                if (rDelta > Math.PI)
                    rDelta -= 2 * Math.PI;

                if (gDelta < -Math.PI)
                    gDelta += 2 * Math.PI;
                if (gDelta > Math.PI)
                    gDelta -= 2 * Math.PI;

                return (Math.Abs(rDelta) < ANGLE && Math.Abs(gDelta) < ANGLE); // this check is double-sided
            }

            public int GetHashCode(EditableUsedMineralGroupModel bx)
            {
                // Packs the channels into one 24-bit value, so (1, 2, 3) becomes 0x010203.
                int val = (((bx.Colour.R << 16) | (bx.Colour.G << 8)) | bx.Colour.B);

                return val.GetHashCode();
            }

            /// <summary>
            /// Removes the entries at index j that the comparer matches with the entry at index i.
            /// It works on a copy, so the list passed in is left unchanged.
            /// </summary>
            public static List<EditableUsedMineralGroupModel> Distinct(List<EditableUsedMineralGroupModel> list, IHaveColour baseColor)
            {
                var answer = list.ToList();

                if (list != null && list.Any())
                {
                    var eq = new ColorGroupEqualityComparer(baseColor);

                    for (var i = 0; i < answer.Count - 1; i++)
                    {
                        for (var j = 1; j < answer.Count; j++)
                        {
                            if (eq.Equals(answer[i], answer[j]))
                            {
                                answer.RemoveAt(j);
                            }
                        }
                    }
                }

                return answer;

            }
        }

        /// <summary>
        /// Moves one unit from b to c while the cube root of c, minus one, is less than the cube
        /// root of b. It returns floor(b), or 0 if b went negative. For N = 20, b starts at 9.375
        /// and stops at 3.375, which returns 3.
        /// </summary>
        private static int MaxDecomposedMinerals(int N)
        {
            var a = 1d / 3d;
            double b = 0.125 * (4 * N - 5);
            var c = N - b;

            for (; b >= 0 && (Math.Pow(c, a) - 1d) < (Math.Pow(b, a)); b--, c++)
            {
                // do nothing
            }

            return b < 0 ? 0 : (int)b;
        }

        /// <summary>
        /// Searches a cube of ±75 per channel around baseColor, clamped to 0..255 with an exclusive
        /// upper end, and keeps only points within squared distance 75². It returns the point whose
        /// nearest used colour is farthest away.
        /// </summary>
        private static HaveColour GetRecommendedColor(IHaveColour baseColor, IEnumerable<EditableUsedMineralGroupModel> usedColors)
        {
            var factor = 75;

            var maxDistanceFromBaseSqr = factor * factor;

            var rStart = baseColor.R - factor;
            var gStart = baseColor.G - factor;
            var bStart = baseColor.B - factor;

            var rEnd = baseColor.R + factor;
            var gEnd = baseColor.G + factor;
            var bEnd = baseColor.B + factor;

            rStart = rStart > 0 ? rStart : 0;
            gStart = gStart > 0 ? gStart : 0;
            bStart = bStart > 0 ? bStart : 0;

            rEnd = rEnd < 255 ? rEnd : 255;
            gEnd = gEnd < 255 ? gEnd : 255;
            bEnd = bEnd < 255 ? bEnd : 255;

            // The filter radius is 2 × 75² = 11250 squared, about 106. That is wider than the
            // search sphere, so used colours just outside the sphere still push candidates away.
            var filtered = usedColors.Where(used => DistanceSqr(baseColor, used) < maxDistanceFromBaseSqr * 2);

            // When no used colour is nearby, the blend itself is returned unchanged.
            if (!filtered.Any())
                return new HaveColour()
                {
                    R = baseColor.R,
                    G = baseColor.G,
                    B = baseColor.B
                };

            var filteredByDistance = filtered.OrderBy(used => DistanceSqr(baseColor, used)).ToList();

            List<EditableUsedMineralGroupModel> cappedColors;

            // When more than 50 colours are nearby, only the 50 closest are tested, which bounds
            // the inner loop.
            if (filteredByDistance.Count > 50)
            {
                ColorGroupEqualityComparer.Distinct(filteredByDistance, baseColor);
                cappedColors = filteredByDistance.Take(50).ToList();
            }
            else
            {
                cappedColors = filteredByDistance;
            }

            // this loop is brute force, we will optimize if this becomes a bottleneck
            var maxDistance = 0;
            HaveColour maxColour = null;

            // The search covers up to 150³ = 3,375,000 points, and each is checked against up to
            // 50 colours.
            for (var R = rStart; R < rEnd; R++)
            {
                for (var G = gStart; G < gEnd; G++)
                {
                    for (var B = bStart; B < bEnd; B++)
                    {
                        if (DistanceSqr(R, G, B, baseColor) <= maxDistanceFromBaseSqr)
                        {
                            // int equivalent to float.MaxValue
                            var leastDistanceFromUsedSqr = int.MaxValue;

                            // now check all colors
                            foreach (var color in cappedColors)
                            {
                                var distanceSq = DistanceSqr(R, G, B, color);

                                if (distanceSq < leastDistanceFromUsedSqr)
                                {
                                    leastDistanceFromUsedSqr = distanceSq;
                                }
                            }

                            // Strict comparison, so among equally distant points the first one
                            // scanned, with the lowest R, then G, then B, wins.
                            if (leastDistanceFromUsedSqr > maxDistance)
                            {
                                maxDistance = leastDistanceFromUsedSqr;
                                maxColour = new HaveColour()
                                {
                                    R = R,
                                    G = G,
                                    B = B
                                };
                            }
                        }
                    }
                }
            }

            return maxColour;
        }

        /// <summary>
        /// Each part of the title must have an entry in baseMinerals. Otherwise First throws, and
        /// Execute reports that as a failure. For "A-B-C", A is overlay-blended with B at weight
        /// 1/3 and then with C at 1/3.
        /// </summary>
        private static IHaveColour GetBlendedColor(EditableUsedMineralGroupModel group, List<DataTransferObjects.Mineral> baseMinerals)
        {
            var decomposedMinerals = group.Title.Split('-').Select(x => baseMinerals.First(y => y.Title == x)).ToList();

            var mixedCalor = decomposedMinerals[0] as IHaveColour;

            for (var i = 1; i < decomposedMinerals.Count; i++)
            {
                mixedCalor = mixedCalor.OverlayBlend(decomposedMinerals[i] as IHaveColour, 1.0 / decomposedMinerals.Count);
            }

            return mixedCalor;
        }

        /// <summary>
        /// Walks the grid with g outermost, then r, then b, starting at offset with steps of
        /// increment. It keeps points whose squared magnitude lies between 90² = 8100 and 178450
        /// and that are not close to skipOver. Titles are assigned in list order, and each channel
        /// is jittered by −3..3 and clamped to 0..255.
        /// </summary>
        private static List<DataTransferObjects.Mineral> GetBaseMinerals(IEnumerable<IHaveColour> skipOver, List<string> allDistinctTitles, int increment, int offset)
        {
            var stopAt = 178450;
            var startAt = 90;
            startAt *= startAt;

            // Generate unique mineral names and generate colors
            var rnd = new Random();

            var rndNo = rnd.Next(-3, 4);

            var baseMinerals = new List<DataTransferObjects.Mineral>();

            int answerCount = 0;

            for (var g = offset; g <= 255; g += increment)
            {
                for (var r = offset; r <= 255; r += increment)
                {
                    for (var b = offset; b <= 255; b += increment)
                    {
                        // Check if this is smaller than all ranges and not close to something else
                        var currentMagnitude = ((r * r) + (g * g) + (b * b));

                        // Only skipOver is checked here, not the points picked earlier in this
                        // call. The grid step already keeps those apart.
                        if (currentMagnitude >= startAt && stopAt >= currentMagnitude && !IsClose(r, g, b, skipOver, increment))
                        {
                            // Select one of the colors to come closest to
                            var name = allDistinctTitles[answerCount];

                            // Create a tinted version of the base color
                            var rVal = Math.Min(255, Math.Max(r + rnd.Next(-3, 4), 0));
                            var gVal = Math.Min(255, Math.Max(g + rnd.Next(-3, 4), 0));
                            var bVal = Math.Min(255, Math.Max(b + rnd.Next(-3, 4), 0));

                            baseMinerals.Add(new DataTransferObjects.Mineral()
                            {
                                R = rVal,
                                G = gVal,
                                B = bVal,
                                Title = name
                            });

                            answerCount++;

                            // Returns as soon as every title has a colour, so the rest of the grid
                            // is not scanned.
                            if (answerCount >= allDistinctTitles.Count)
                                return baseMinerals;
                        }
                    }
                }
            }

            // if we managed to not hit the offset
            if (baseMinerals.Count < allDistinctTitles.Count)
            {
                // The caller catches this, shrinks the step and tries again.
                throw new Exception("Increment is too large");
            }

            return baseMinerals;
        }

        /// <summary>
        /// True when the point lies within 95% of one grid step of any listed colour. For a step of
        /// 85 the squared threshold is 80.75² = 6520.56, truncated to 6520.
        /// </summary>
        private static bool IsClose(int r, int g, int b, IEnumerable<IHaveColour> colours, int increment)
        {
            // minimum distance between colors should be 95% of increment
            var MIN_DISTANCE_BETWEEN_COLOUR = (int)(increment * 0.95 * (increment * 0.95));

            foreach (var color in colours)
            {
                if (DistanceSqr(r, g, b, color) < MIN_DISTANCE_BETWEEN_COLOUR)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Squared Euclidean distance, so all thresholds are compared squared and no square root is
        /// needed. The largest possible value, 3 × 255² = 195075, fits in an int.
        /// </summary>
        private static int DistanceSqr(int r, int g, int b, IHaveColour group)
        {
            return ((r - group.R) * (r - group.R)) + ((g - group.G) * (g - group.G)) + ((b - group.B) * (b - group.B));
        }

        private static int DistanceSqr(int r, int g, int b, EditableUsedMineralGroupModel group)
        {
            return ((r - group.Colour.R) * (r - group.Colour.R)) + ((g - group.Colour.G) * (g - group.Colour.G)) + ((b - group.Colour.B) * (b - group.Colour.B));
        }

        private static int DistanceSqr(IHaveColour colour, EditableUsedMineralGroupModel group)
        {
            return ((colour.R - group.Colour.R) * (colour.R - group.Colour.R)) + ((colour.G - group.Colour.G) * (colour.G - group.Colour.G)) + ((colour.B - group.Colour.B) * (colour.B - group.Colour.B));
        }
    }
}
