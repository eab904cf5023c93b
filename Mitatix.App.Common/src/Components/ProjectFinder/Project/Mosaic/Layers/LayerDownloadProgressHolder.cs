/*
 * Counts pending download jobs per layer id, adding one per job and removing one per finished job,
 * and deletes a layer's entry instead of storing zero.
 */
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers
{
    public class LayerDownloadProgressHolder
    {
        private readonly Dictionary<string, int> _layerFilesToDownload = new Dictionary<string, int>();

        /// <summary>
        /// True while any layer has a pending job, because counts are never stored at zero.
        /// </summary>
        public bool HasJobs => _layerFilesToDownload.Count != 0;

        public void AddJobForLayer(string layerId)
        {
            int num;
            // A missing key leaves num at 0, so the first add stores 1.
            _layerFilesToDownload.TryGetValue(layerId, out num);
            num++;
            _layerFilesToDownload[layerId] = num;
        }

        public int LayerDownloadCount(string layerId)
        {
            int num;
            _layerFilesToDownload.TryGetValue(layerId, out num);
            return num;
        }

        public void RemoveJobForLayer(string layerId)
        {
            int num;
            _layerFilesToDownload.TryGetValue(layerId, out num);
            // An unknown layer or a last job removes the key; a count of 3 becomes 2.
            if (num <= 1)
            {
                _layerFilesToDownload.Remove(layerId);
                return;
            }
            num--;
            _layerFilesToDownload[layerId] = num;
        }
    }
}
