/*
 * A boundary whose From and To can be edited with change notification, plus a way back to a plain
 * boundary. One constructor takes only a range; another copies title, colour and percentages from
 * an existing boundary. Convert produces a new BoundaryDisplay from the current values.
 */
using System.Linq;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.General.Extensions;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.DialogHelpers
{
    public class EditableBoundaryDisplay : BoundaryDisplay
    {
        /// <summary>
        /// The range goes both to the base constructor and to this class's own change-notifying
        /// properties.
        /// </summary>
        public EditableBoundaryDisplay(double from, double to) : base(from, to)
        {
            From = from;
            To = to;
        }

        public EditableBoundaryDisplay(BoundaryDisplay boundary) : base(boundary.From, boundary.To)
        {
            Title = boundary.Title;
            BackgroundColour = boundary.BackgroundColour;
            EndPercentage = boundary.EndPercentage;
            StartPercentage = boundary.StartPercentage;
            From = boundary.From;
            To = boundary.To;
        }

        private double _from;
        public double From
        {
            get => _from;
            set
            {
                // Exact double comparison; any different value, however small the difference,
                // raises a change.
                if (_from == value)
                {
                    return;
                }
                _from = value;
                RaisePropertyChanged(PropertyNames.From);
            }
        }

        private double _to;
        public double To
        {
            get => _to;
            set
            {
                if (_to == value)
                {
                    return;
                }
                _to = value;
                RaisePropertyChanged(PropertyNames.To);
            }
        }

        /// <summary>
        /// Builds a new BoundaryDisplay from the edited range and copied display fields, leaving
        /// this object unchanged.
        /// </summary>
        public BoundaryDisplay Convert()
        {
            return new BoundaryDisplay(From, To)
            {
                Title = Title,
                BackgroundColour = BackgroundColour,
                EndPercentage = EndPercentage,
                StartPercentage = StartPercentage
            };
        }
    }
}
