/*
 * Extension methods on `ImageProducts` and `ImageProductSubSection` that decide which image
 * subsections act as masking layers, based only on fixed `ProductId` values. Each layer finder
 * walks the sensors in descending `DisplayOrder`, so sensors with a higher display order come
 * first in the result. Box masking yields at most one background per sensor. Core masking pairs a
 * background with a mask image for each sensor that has both. `AreCoreMasksAvailable` answers,
 * without building anything, whether such a core pair exists.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;

namespace Mitatix.App.Common.Components.Masking.MaskingLayers
{
    /// <summary>
    /// MaskingLayers class contains logic defining which layers should be used for various states.
    /// </summary>

    public static class MaskingLayers
    {

        /// <summary>
        /// A null input returns null rather than an empty list, which lets callers skip
        /// dispatching. For each sensor, only the first box background found, walking sections and
        /// subsections in their stored order, is added. For example, sensors with `DisplayOrder` 1
        /// and 3 that each hold a background give a list with sensor 3's background first and
        /// sensor 1's second.
        /// </summary>
        public static IEnumerable<ImageProductSubSection> GetBoxMaskingLayers(this ImageProducts imageProducts)
        {
            if (imageProducts == null)
            {
                return null;
            }

            var backgrounds = new List<ImageProductSubSection>();

            var sensors = imageProducts.Sensors.OrderByDescending(x => x.DisplayOrder);
            foreach (var sensor in sensors)
            {
                // Reset for each sensor, so every sensor can add one background of its own.
                bool found = false;
                foreach (var section in sensor.Sections)
                {
                    foreach (var subSection in section.SubSections)
                    {
                        if (subSection.IsBoxMaskBackgroundImage())
                        {
                            backgrounds.Add(subSection);

                            // Break out of the section loops for this sensor
                            found = true;
                            break;
                        }

                        if (found)
                        {
                            break;
                        }
                    }

                    // The flag carries the match out of the subsection loop, so the section loop
                    // stops too and no second background from the same sensor is added.
                    if (found)
                    {
                        break;
                    }
                }
            }


            return backgrounds;
        }

        /// <summary>
        /// Maps each sensor's core background to its mask, and returns null for a null input. A
        /// sensor adds an entry only when both a background and a mask exist. The two searches are
        /// independent, and each starts again from the first section. For example, if section "A"
        /// has only a mask and section "B" has only a background, the pair is B's background with
        /// A's mask.
        /// </summary>
        public static Dictionary<ImageProductSubSection, ImageProductSubSection> GetCoreMaskingLayers(this ImageProducts imageProducts)
        {
            if (imageProducts == null)
            {
                return null;
            }

            var layers = new Dictionary<ImageProductSubSection, ImageProductSubSection>();

            var sensors = imageProducts.Sensors.OrderByDescending(x => x.DisplayOrder);
            foreach (var sensor in sensors)
            {
                ImageProductSubSection productBackground = null;
                ImageProductSubSection productMask = null;

                // Sections are searched by name here, and the mask search below uses the same
                // order.
                var sections = sensor.Sections.OrderBy(x => x.Name);
                // `sections` is a deferred query, so each `foreach` over it sorts the sections by
                // name again.
                foreach (var section in sections)
                {
                    // Find background image 
                    productBackground = section.SubSections.OrderBy(x => x.DisplayOrder).FirstOrDefault(x => x.IsCoreMaskBackgroundImage());
                    if (productBackground != null)
                    {
                        break;
                    }
                }

                // Without a background the mask search is skipped, so masks alone never make an
                // entry.
                if (productBackground != null)
                {
                    foreach (var section in sections)
                    {
                        // Find mask image 
                        productMask = section.SubSections.OrderBy(x => x.DisplayOrder).FirstOrDefault(x => x.IsCoreMaskImage());
                        if (productMask != null)
                        {
                            break;
                        }
                    }

                    if (productMask != null)
                    {
                        layers.Add(productBackground, productMask);
                    }
                }
            }

            return layers;
        }

        /// <summary>
        /// Exact, case-sensitive match on `ProductId`; any other value, null included, gives false.
        /// </summary>
        public static bool IsBoxMaskImage(this ImageProductSubSection subSection)
        {
            switch (subSection.ProductId)
            {
                case "64": //box full generated
                case "70": //box focus generated
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Some ids here ("331", "1267", "1268", "1272") also count as core mask backgrounds. As a
        /// result, the same subsection can serve as a background in both editing modes.
        /// </summary>
        public static bool IsBoxMaskBackgroundImage(this ImageProductSubSection subSection)
        {
            switch (subSection.ProductId)
            {
                case "63":
                    // DRI_BOX_TEXTURE_FULL - full background
                case "69":
                    // DRI_BOX_TEXTURE_FOCUS - best focus background
                    return true;
                case "2529":
                case "2531":
                    // DRI_BOX_WHITE_LIGHT_FULL and DRI_BOX_WHITE_LIGHT_FOCUS, aka white light ONRMRI
                case "1272":
                case "1267" :
                case "1268" :
                // DMDN and DDDN
                case "1313" :
                case "331":
                    // RGB pl 467
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Ids accepted as core-mask backgrounds; these drive the background search in
        /// `GetCoreMaskingLayers` and `AreCoreMasksAvailable`.
        /// </summary>
        public static bool IsCoreMaskBackgroundImage(this ImageProductSubSection subSection)
        {
            switch (subSection.ProductId)
            {
                case "66":
                    // DRI_FULL_CORE_BOX_TEXTURE_NONORM

                case "331":
                    // RGB pl 467

                case "1272":
                    //DMDN

                case "2462":
                    // DRI Cylindrical Mapping for Mask DI Core Images - NonNorm Pl Corrected

                case "1267":
                case "1268":
                case "2451":
                    // DRI Cylindrical Mapping for Mask DI Core Images Product

                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only "35" and "249" count as core mask images, and these are what a core background gets
        /// paired with.
        /// </summary>
        public static bool IsCoreMaskImage(this ImageProductSubSection subSection)
        {
            switch (subSection.ProductId)
            {
                case "35":
                // DRI_CORE_FOCUS_MASKED

                case "249" :
                // DRI_CORE_FOCUS_MASKED Cylindrical Mask

                    return true;
                default:
                    return false;
            }
        }


        /// <summary>
        /// Returns true exactly when `GetCoreMaskingLayers` would return a non-empty map, because
        /// order does not affect whether a pair exists. Unlike that method, it does not check for
        /// null, so `imageProducts` must be non-null.
        /// </summary>
        public static bool AreCoreMasksAvailable(this ImageProducts imageProducts)
        {
            var sensors = imageProducts.Sensors.OrderByDescending(x => x.DisplayOrder);
            foreach (var sensor in sensors)
            {
                bool foundBackground = false;
                foreach (var section in sensor.Sections)
                {
                    var backgroundImage = section.SubSections.FirstOrDefault(x => x.IsCoreMaskBackgroundImage());
                    if (backgroundImage != null)
                    {
                        foundBackground = true;
                    }

                    if (foundBackground)
                    {
                        break;
                    }
                }

                // A sensor with masks but no background cannot form a pair, so it is skipped.
                if (!foundBackground)
                {
                    continue;
                }

                // Its ok if we get here, as we have a background straight away
                foreach (var section in sensor.Sections)
                {
                    var maskedImage = section.SubSections.FirstOrDefault(x => x.IsCoreMaskImage());
                    if (maskedImage != null)
                    {
                        return true;
                    }
                }



            }

            return false;
        }
    }
}
