/*
 * Model of one sensor's data for a box: name, order and id, its box and core images, a box mask
 * template, and its box and core masks.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using System.Collections.Generic;
    using Mitatix.App.SPA.Host.Modules.GraphQLModules.Common;

    public class Sensor
    {
        public string Name { get; set; }

        public int Order { get; set; }

        public int Id { get; set; }

        public IEnumerable<Image> BoxImages { get; set; }

        public IEnumerable<Image> CoreImages { get; set; }

        public BoxMaskTemplate BoxMaskTemplate { get; set; }

        public Mask BoxMask { get; set; }

        public Mask CoreMask { get; set; }
    }
}
