/*
 * QA/QC state of a borehole, edited or unedited, each with a display description.
 */
using System.ComponentModel.DataAnnotations;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels
{
    public enum BoreholeQAQCStates
    {
        [Display(Description = "Edited")]
        Edited,

        [Display(Description = "Unedited")]
        Unedited
    }
}
