/*
 * Gives a box layer a QA/QC override callback, a predicate that matches a tray, and the borehole
 * the layer belongs to.
 */
using Mitatix.App.Common.Components.Masking.QualityAssurance.Dtos;
using System;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing
{
    public interface IBoxLayerActions
    {
        Action<bool> CreateQaqcOverrideItem { get; }

        Func<TrayObjectIdentifier, bool> EqualsTray { get; }

        string BoreholeId { get; }
    }
}
