/*
 * An immutable message that carries the mineral legends loaded for one borehole in one project.
 * FetchBoreholeDetails dispatches it after a successful request, stamped with the time the result
 * arrived.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    public class FetchBoreholeMineralLegendsSucceeded : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "FetchBoreholeMineralLegendsSucceeded";
        public FetchBoreholeMineralLegendsSucceeded(string projectId, string boreholeId, 
                                                    List<MineralLegend> mineralLegends, 
                                                    DateTime now) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            AtTime = now;
            MineralLegends = mineralLegends;
        }

        public DateTime AtTime { get; }
        public string BoreholeId { get; }
        public string ProjectId { get; }
        /// <summary>
        /// This is the same list instance that FetchBoreholeDetails keeps in its own field, so a
        /// change made through either reference is visible through the other.
        /// </summary>
        public List<MineralLegend> MineralLegends { get; }
    }
}
