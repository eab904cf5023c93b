/*
 * Holds bindable layout data for a selector heading: a container width, a title string and a
 * configured layer. Each setter returns early when the value is unchanged and otherwise stores it
 * and raises a change notification. UpdateContainerDimensions is a method-style entry point that
 * routes a new width through the ContainerWidth setter.
 */
using System;
using System.Linq.Expressions;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing
{
   using MvvmCross.Core.ViewModels;

   using Services.Image;

   public class SelectorTitle : MvxNotifyPropertyChanged
   {
      private double _containerWidth;
      private ConfiguredLayer _forConfiguredLayer;

      public double ContainerWidth
      {
         get { return _containerWidth; }
         set
         {
            // Exact double comparison, so only a bit-identical width skips the notification.
            if (_containerWidth == value) return;
            _containerWidth = value;
            RaisePropertyChanged(() => ContainerWidth);
         }
      }


      public string Title
      {
         get { return _title; }
         set
         {
            if (string.Equals(_title, value, StringComparison.Ordinal)) return;
            _title = value;
            RaisePropertyChanged(() => Title);
         }
      }

      public void UpdateContainerDimensions(double width)
      {
         ContainerWidth = width;
      }

      /// <summary>
      /// Initial value returned by Title until a caller assigns one.
      /// </summary>
      private string _title = "Hello";

      public ConfiguredLayer ForConfiguredLayer
      {
         get { return _forConfiguredLayer; }
         set
         {
            if (Equals(_forConfiguredLayer, value)) return;
            _forConfiguredLayer = value;
            RaisePropertyChanged(() => ForConfiguredLayer);
            RaisePropertyChanged(() => ForConfiguredLayer);
         }
      }
   }
}
