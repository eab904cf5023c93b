/*
 * Plain data types for a table of cells. A row and a column each hold a list of cells, and a cell
 * carries display text, two display flags fixed at construction, and an optional command.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    public class Row
    {
        public List<Cell> Cells { get; set; } = new List<Cell>();
    }

    public class Column
    {
        public List<Cell> Cells { get; set; } = new List<Cell>();
    }

    public class Cell
    {
        /// <summary>
        /// Each shorter constructor sets the flags it does not take to false, so a bare Cell has
        /// null text and neither flag set.
        /// </summary>
        public Cell() : this(null, false) { }

        public Cell(string text) : this(text, false) { }

        public Cell(string text, bool firstCR) : this(text, firstCR, false) { }

        public Cell(string text, bool firstCR, bool showRed)
        {
            FirstRowOrColumn = firstCR;
            ShowRed = showRed;
            DisplayString = text;
        }

        public bool FirstRowOrColumn { get; }

        public bool ShowRed { get; }

        public string DisplayString { get; }

        public ICommand Command { get; set; }

        /// <summary>
        /// True once a command is assigned; Command can still be set after construction, while the
        /// other properties cannot.
        /// </summary>
        public bool HasCommand => Command != null;
    }
}
