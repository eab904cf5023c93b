/*
 * Holds one lithology interval as a bindable depth item whose colours, image path, title, comment
 * and short code notify the UI when they change. Each setter returns early when the new value
 * equals the stored one, so only real changes raise a notification. The extension methods turn one
 * or many of these items into LithologyLog transfer objects for the service layer.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Lithology
{
    /// <summary>
    /// The depth range comes from the base constructor, and the extensions below read it back
    /// through From and To.
    /// </summary>
    public class LithologyDisplay : DepthDisplayItem
    {
        private int backgroundColour;
        private int foregroundColour;
        private string rockImagePath;
        private string title;
        private string comment;
        private string shortCode;

        public int BackgroundColour
        {
            get { return backgroundColour; }
            set { 
                // Returning before the assignment keeps repeated bindings of the same colour from
                // raising property-changed events.
                if (backgroundColour == value)
                    return;
                backgroundColour = value; 
                RaisePropertyChanged(() => BackgroundColour);
            }
        }
        public int ForegroundColour
        {
            get { return foregroundColour; }
            set { 
                if (foregroundColour == value)
                    return;
                foregroundColour = value; 
                RaisePropertyChanged(() => ForegroundColour);
            }
        }

        public string RockImagePath
        {
            get { return rockImagePath; }
            set { 
                // The comparison is ordinal, so a change in letter case counts as a change. Two
                // nulls compare equal, so setting null on a null path raises nothing.
                if (String.Equals(rockImagePath, value, StringComparison.Ordinal))
                    return;

                rockImagePath = value; 
                RaisePropertyChanged(() => RockImagePath);
            }
        }

        public string Title
        {
            get { return title; }
            set { 
                if (String.Equals(title, value, StringComparison.Ordinal))
                    return;
                title = value; 
                RaisePropertyChanged(() => Title);
            }
        }

        public string Comment
        {
            get { return comment; }
            set { 
                if (String.Equals(comment, value, StringComparison.Ordinal))
                    return;
                comment = value; 
                RaisePropertyChanged(() => Comment);
            }
        }

        public string ShortCode
        {
            get { return shortCode; }
            set { 
                if (String.Equals(shortCode, value, StringComparison.Ordinal))
                    return;
                shortCode = value; 
                RaisePropertyChanged(() => ShortCode);
            }
        }

        /// <summary>
        /// Both depth bounds go straight to DepthDisplayItem, which stores them.
        /// </summary>
        public LithologyDisplay(double from, double to) : base(from, to)
        {
        }
    }

    public static class LithologyDisplayExtensions
    {
        public static List<LithologyLog> ToLithologyLog(this IEnumerable<LithologyDisplay> lithologies)
        {
            var logs = new List<LithologyLog>();
            // The output keeps the input order. An empty sequence gives an empty list.
            foreach (var lithology in lithologies)
                logs.Add(lithology.ToLithologyLog());
            return logs;
        }

        public static LithologyLog ToLithologyLog(this LithologyDisplay lithology)
        {
            // BackgroundColour is written as BaseColour. ForegroundColour, RockImagePath and
            // ShortCode have no field here, so they are not carried into the log.
            return new LithologyLog
            {
                BaseColour = lithology.BackgroundColour,
                From = lithology.From,
                To = lithology.To,
                Comment = lithology.Comment,
                Title = lithology.Title
            };
        }
    }
}
