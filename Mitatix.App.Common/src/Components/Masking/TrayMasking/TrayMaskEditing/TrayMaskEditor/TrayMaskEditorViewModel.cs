/*
 * Drives the tray mask editor screen: it reads the app state on each store update, loads the
 * editor web page for the current box, and manages the leave and rotate confirmation prompts.
 * Update closes the component when navigation no longer names a box, borehole and editing mode.
 * Otherwise it runs the one-time Initialize and then compares the reducer's GoBackRequested with
 * the prompt flag to either show a warning or dispatch the final navigate-back. Commands dispatch
 * messages through ActionCreator rather than changing state directly. Start and OnClose bracket a
 * telemetry scene with the same name.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Components.Telemetry.Messages;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor
{
   using System;
   using System.Windows.Input;
   using System.Linq.Expressions;

   using Messages;
   using ActionCreator = Messages.ActionCreator;

   using MvvmCross.Core.ViewModels;

   using Redux;
   using Website;
   using RotateCore = BoxRotation.ActionCreator;
   using ProjectFinder.Project.Mosaic;
   using ProjectFinder.Project.Mosaic.Boxes;
   using ProjectFinder.Project;
   using QualityAssurance;
   using IXTADOR.Shared.Services.Quality;
   using IXTADOR.Shared.Services.Locks;
   using Services.WebApp;
   using Services.AutoSave;

   using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;

   /// <summary>
   /// Bindable component over AppState; Update is called with each new state, and the derived
   /// properties below are set from it.
   /// </summary>
   public class TrayMaskEditorViewModel : MvxComponent<AppState>
   {
      private readonly IWebAppHostResolver _webAppHostResolver;
      private readonly IAutoSaveFolderDeleter _autoSaveFolderDeleter;
      /// <summary>
      /// Last rotation seen from the box state; a change in Update triggers a page reload and is
      /// the base for the next rotate step.
      /// </summary>
      private int _currentRotation;
      private bool _canShowAreYouSureToBackPrompt;
      private string _areYouSureToBackPromptMessage;
      private string _areYouSureToBackPromptSubMessage;
      private string _boxId;
      private string _boreholeId;
      private string _projectName;
      private string _boreholeName;
      private string _boxName;
      private bool _canShowRotateLeftAndReloadPrompt;
      private double? _coreLength;
      private bool _canShowRotateRightAndReloadPrompt;
      private WebsiteViewModel _websiteViewModel;
      private NavigationState.EditingState _editingState;
      /// <summary>
      /// Guards Initialize so names, ids and the mask URL are read from state only once per
      /// instance.
      /// </summary>
      private bool _initialized;

      public TrayMaskEditorViewModel(
         IStore<AppState> store,
         IWebAppHostResolver webAppHostResolver,
         IAutoSaveFolderDeleter autoSaveFolderDeleter)
         : base(store)
      {
         _webAppHostResolver = webAppHostResolver;
         _autoSaveFolderDeleter = autoSaveFolderDeleter;
         // Created once here; its setter is private, so the same web view model serves the whole
         // editor session.
         WebsiteViewModel = new WebsiteViewModel(store);
      }

      /// <summary>
      /// Each read builds a new command; properties that raise change notifications for commands
      /// make bindings fetch them again.
      /// </summary>
      public ICommand BackCommand => new MvxCommand(this.BackCommandHandler);
      public ICommand BackToBoxSelectCommand => new MvxCommand(this.BackCommandHandler);

      public ICommand DiscardChangesCommand => new MvxCommand(this.DiscardChangesCommandHandler);
      public ICommand ResumeEditingCommand => new MvxCommand(this.ResumeEditingCommandHandler);

      public ICommand ViewHistoryCommand => new MvxCommand(this.ViewHistoryCommandHandler);
      public ICommand CloseHistoryCommand => new MvxCommand(this.CloseHistoryCommandHandler);

      public ICommand RotateRightCommand => new MvxCommand(this.RotateRightCommandHandler);
      public ICommand RotateLeftCommand => new MvxCommand(this.RotateLeftCommandHandler);

      public ICommand ShowRotateLeftAndReloadPromptCommand =>
                new MvxCommand(ShowRotateLeftAndReloadPromptCommandHandler);

      public ICommand ShowRotateRightAndReloadPromptCommand =>
                new MvxCommand(ShowRotateRightAndReloadPromptCommandHandler);

      public ICommand CancelRotationCommand => new MvxCommand(CancelRotationCommandHandler);

      /// <summary>
      /// Derived from the three prompt flags, so every setter that changes one of them also raises
      /// IsPopupOpen.
      /// </summary>
      public bool IsPopupOpen => CanShowAreYouSureToBackPrompt ||
                                CanShowRotateLeftAndReloadPrompt ||
                                CanShowRotateRightAndReloadPrompt;

      public bool CanShowAreYouSureToBackPrompt
      {
         get { return _canShowAreYouSureToBackPrompt; }
         set
         {
            if (_canShowAreYouSureToBackPrompt == value) return;
            _canShowAreYouSureToBackPrompt = value;
            RaisePropertyChanged(() => IsPopupOpen);
            RaisePropertyChanged(() => CanShowAreYouSureToBackPrompt);
         }
      }

      public string AreYouSureToBackPromptMessage
      {
         get { return _areYouSureToBackPromptMessage; }
         set
         {
            if (string.Equals(_areYouSureToBackPromptMessage, value, StringComparison.Ordinal)) return;
            _areYouSureToBackPromptMessage = value;
            RaisePropertyChanged(() => AreYouSureToBackPromptMessage);
         }
      }

      public string AreYouSureToBackPromptSubMessage
      {
         get { return _areYouSureToBackPromptSubMessage; }
         set
         {
            if (string.Equals(_areYouSureToBackPromptSubMessage, value, StringComparison.Ordinal)) return;
            _areYouSureToBackPromptSubMessage = value;
            RaisePropertyChanged(() => AreYouSureToBackPromptSubMessage);
         }
      }

      public string BoxId
      {
         get { return _boxId; }
         set
         {
            if (string.Equals(_boxId, value, StringComparison.Ordinal)) return;
            _boxId = value; 
            // The view-history and rotate commands use BoxId, so their bindings are refreshed when
            // it changes.
            RaisePropertyChanged(() => ViewHistoryCommand);
            RaisePropertyChanged(() => RotateRightCommand);
            RaisePropertyChanged(() => RotateLeftCommand);
            RaisePropertyChanged(() => BoxId);
         }
      }

      public string BoreholeId
      {
         get { return _boreholeId; }
         set
         {
            if (string.Equals(_boreholeId, value, StringComparison.Ordinal)) return;
            _boreholeId = value;
            RaisePropertyChanged(() => BackCommand);
            RaisePropertyChanged(() => BackToBoxSelectCommand);
            RaisePropertyChanged(() => BoreholeId);
         }
      }

      public string ProjectName
      {
         get { return _projectName; }
         set
         {
            if (string.Equals(_projectName, value, StringComparison.Ordinal)) return;
            _projectName = value;
            RaisePropertyChanged(() => ProjectName);
         }
      }

      public string BoreholeName
      {
         get { return _boreholeName; }
         set
         {
            if (string.Equals(_boreholeName, value, StringComparison.Ordinal)) return;
            _boreholeName = value;
            RaisePropertyChanged(() => BoreholeName);
         }
      }

      public string BoxName
      {
         get { return _boxName; }
         set
         {
            if (string.Equals(_boxName, value, StringComparison.Ordinal)) return;
            _boxName = value;
            RaisePropertyChanged(() => BoxName);
         }
      }

      public double? CoreLength
      {
         get { return _coreLength; }
         set
         {
            // Nullable comparison: null equals only null, so a change between unknown and a length
            // still notifies.
            if (_coreLength == value) return;
            _coreLength = value;
            RaisePropertyChanged(() => CoreLength);
         }
      }

      public bool CanShowRotateLeftAndReloadPrompt
      {
         get { return _canShowRotateLeftAndReloadPrompt; }
         set
         {
            if (_canShowRotateLeftAndReloadPrompt == value) return;
            _canShowRotateLeftAndReloadPrompt = value;
            RaisePropertyChanged(() => IsPopupOpen);
            RaisePropertyChanged(() => CanShowRotateLeftAndReloadPrompt);
         }
      }

      public bool CanShowRotateRightAndReloadPrompt
      {
         get { return _canShowRotateRightAndReloadPrompt; }
         set
         {
            if (_canShowRotateRightAndReloadPrompt == value) return;
            _canShowRotateRightAndReloadPrompt = value;
            RaisePropertyChanged(() => IsPopupOpen);
            RaisePropertyChanged(() => CanShowRotateRightAndReloadPrompt);
         }
      }

      /// <summary>
      /// Only records a back request; Update decides whether to prompt or leave once the reducer
      /// sets GoBackRequested.
      /// </summary>
      private void BackCommandHandler() =>
                    this.Dispatch(ActionCreator.GoBackToBoxMaskEditingSelectorRequest(BoreholeId));

      private void DiscardChangesCommandHandler()
      {
         // The prompt is hidden before dispatching so that, when Update sees GoBackRequested set
         // to true again, the mismatch sends it down the navigate-back path.
         CanShowAreYouSureToBackPrompt = false;
         this.Dispatch(ActionCreator.DiscardChangesToBoxMask());
         RaisePropertyChanged(() => IsPopupOpen);
      }

      private void ResumeEditingCommandHandler()
      {
         // Hiding the prompt here and clearing GoBackRequested in the reducer make both values
         // false, so Update takes no further action.
         CanShowAreYouSureToBackPrompt = false;
         this.Dispatch(ActionCreator.ResumeEditingOnBoxMask());
         RaisePropertyChanged(() => IsPopupOpen);
      }

      private void ViewHistoryCommandHandler()
      {
         this.Dispatch(ActionCreator.ViewBoxAuditHistory(this, BoxId));
      }


      private void CloseHistoryCommandHandler()
      {
         this.Dispatch(ActionCreator.CloseHistoryView());
      }

      /// <summary>
      /// Steps clockwise and wraps into the range -90 to 180: 90 becomes 180, and 180 becomes 270
      /// minus 360, giving -90.
      /// </summary>
      private void RotateRightCommandHandler()
      {
         var newRotation = _currentRotation + 90;
         if (newRotation > 180) newRotation -= 360;
         this.Dispatch(ActionCreator.RotateBox(BoxId, newRotation));
      }

      /// <summary>
      /// Steps anticlockwise with the same range: 0 becomes -90, and -90 becomes -180 plus 360,
      /// giving 180.
      /// </summary>
      private void RotateLeftCommandHandler()
      {
         var newRotation = _currentRotation - 90;
         if (newRotation < -90) newRotation += 360;
         this.Dispatch(ActionCreator.RotateBox(BoxId, newRotation));
      }

      /// <summary>
      /// Only opens the confirmation; the rotation itself is sent by RotateLeftCommand.
      /// </summary>
      private void ShowRotateLeftAndReloadPromptCommandHandler()
      {
         CanShowRotateLeftAndReloadPrompt = true;
         RaisePropertyChanged(() => CanShowRotateLeftAndReloadPrompt);
      }

      private void ShowRotateRightAndReloadPromptCommandHandler()
      {
         CanShowRotateRightAndReloadPrompt = true;
         RaisePropertyChanged(() => CanShowRotateRightAndReloadPrompt);
      }

      /// <summary>
      /// Closes whichever rotation prompt is open without dispatching a rotation.
      /// </summary>
      private void CancelRotationCommandHandler()
      {
         CanShowRotateRightAndReloadPrompt = false;
         CanShowRotateLeftAndReloadPrompt = false;
      }

      public WebsiteViewModel WebsiteViewModel
      {
         get { return _websiteViewModel; }
         private set
         {
            if (Equals(_websiteViewModel, value)) return;
            _websiteViewModel = value;
            RaisePropertyChanged(() => WebsiteViewModel);
            RaisePropertyChanged(() => WebsiteViewModel);
         }
      }

      public override void Start()
      {
         base.Start();
         // Paired with the StopScene sent in OnClose under the same scene name.
         this.Dispatch(TelemetryActionCreator.StartScene("Tray Mask Editor"));
      }

      private void ReloadWebpage()
      {
         WebsiteViewModel.ReloadWebpage();
      }

      /// <summary>
      /// Based on _editingState, which Initialize sets and then notifies; before that it falls to
      /// the default branch.
      /// </summary>
      public string TrayMaskEditingSelectorTitle
      {
         get
         {
            switch (_editingState)
            {
               case NavigationState.EditingState.BoxMaskEditing:
                  return "Box Mask Editing";
               case NavigationState.EditingState.CoreMaskEditing:
                  return "Core Mask Editing";
               default:
                  return "Error";
            }
         }
      }

      /// <summary>
      /// Reads box, borehole and project details once from the first state that reaches it. A
      /// missing box or borehole throws an ArgumentException, while a missing project leaves
      /// ProjectName unset.
      /// </summary>
      private void Initialize(AppState appState, BoxState boxState)
      {
         if(_initialized) return;
         _initialized = true;

         var navigationState = appState.NavigationState;
         // Uses the navigation box id directly because BoxId is not yet assigned at this point.
         SetMaskUri(navigationState.BoxId, navigationState.CurrentlyEditing);
         BoxId = navigationState.BoxId;
         BoreholeId = navigationState.BoreholeId;

         if (boxState != null)
         {
            BoxName = boxState.Name;

            if (boxState.BoxStart.HasValue && boxState.BoxEnd.HasValue)
            {
               // Absolute value, so swapped bounds still give a positive length: start 12.0 and
               // end 10.5 give 1.5.
               CoreLength = Math.Abs(boxState.BoxEnd.Value - boxState.BoxStart.Value);
            }

            RaisePropertyChanged(() => BoxName);
         }
         else
         {
            throw new ArgumentException($"Unable to find box ({navigationState.BoxId})");
         }

         var boreholeState = AppStateSelectors.GetBoreholeState(appState, navigationState.BoreholeId);
         if (boreholeState != null)
         {
            BoreholeName = boreholeState.Name;
            RaisePropertyChanged(() => BoreholeName);
         }
         else
         {
            throw new ArgumentException($"Unable to find borehole ({navigationState.BoreholeId})");
         }

         var projectState = AppStateSelectors.GetProject(appState, navigationState.ProjectId);
         if (projectState != null)
         {
            ProjectName = projectState.Name;
         }

         // Seeds the rotation from the box so the first Update does not see a change and reload
         // the page.
         _currentRotation = boxState.Rotation;
         _editingState = appState.NavigationState.CurrentlyEditing;
         RaisePropertyChanged(() => TrayMaskEditingSelectorTitle);
      }

      protected override void Update(AppState appState)
      {
         var localState = appState.MaskingState.BoxMaskEditorState;
         var navigationState = appState.NavigationState;

         var boxId = navigationState.BoxId;
         var boreholeId = navigationState.BoreholeId;
         var projectId = navigationState.ProjectId;
         var editingState = navigationState.CurrentlyEditing;

         // With no box, borehole or editing mode, the editor has nothing to show and closes itself
         // before any state is read.
         if (string.IsNullOrEmpty(boxId) || string.IsNullOrEmpty(boreholeId) ||
             editingState == NavigationState.EditingState.None)
         {
            this.Close(this);
            return;
         }

         var boxState = AppStateSelectors.GetBoxState(appState, navigationState.BoxId);

         Initialize(appState, boxState);

         var qaqc = QualityAssuranceStateSelectors.GetSensorQAQCMetaDataForBox(
             appState.MaskingState.QualityAssurance, projectId, boreholeId, boxId);

         // Acts only when the reducer's back request and the prompt's visibility disagree, so
         // repeated updates with the same state do nothing here.
         if (localState.GoBackRequested != CanShowAreYouSureToBackPrompt)
         {
            var isDirty = localState.HasUnsavedChanges;
            var careAboutComplete = localState.CareAboutComplete;
            var isComplete = IsComplete(qaqc, editingState);
            // Reads as isDirty || (!isComplete && careAboutComplete). Unsaved work always prompts;
            // an incomplete mask prompts only while CareAboutComplete is true.
            if (isDirty || !isComplete && careAboutComplete)
            {
               CanShowAreYouSureToBackPrompt = localState.GoBackRequested;

               // Unsaved changes take priority over the incomplete-mask wording when both apply.
               if (isDirty)
               {
                  AreYouSureToBackPromptMessage = "You have unsaved changes";
                  AreYouSureToBackPromptSubMessage = "You will lose all of your changes if you continue";
               }
               else if (!isComplete)
               {
                  AreYouSureToBackPromptMessage = "You have not completed the mask";
                  AreYouSureToBackPromptSubMessage = "You might not be able to open other boxes";
               }
            }
            else
            {
               // Nothing is at risk, or the user discarded changes, so leaving goes ahead without
               // a prompt.
               this.Dispatch(ActionCreator.CancelBoxMaskEditor(boreholeId));
            }
         }

         // A rotation stored in state, such as one dispatched by the rotate commands, reloads the
         // page so the editor shows the new orientation.
         if (boxState.Rotation != _currentRotation)
         {
            _currentRotation = boxState.Rotation;
            ReloadWebpage();
         }

         // Passes each new state to the web view model.
         WebsiteViewModel.UpdateProxy(appState);

         RaisePropertyChanged(() => IsPopupOpen);
      }

      /// <summary>
      /// Only core mask editing with QA/QC data present can count as incomplete; a null
      /// coreMaskCompleted counts as not done. Other modes count as complete.
      /// </summary>
      private bool IsComplete(BoxQAQCMetaDataDto qaqc, NavigationState.EditingState editingState)
      {
         if (qaqc != null && editingState == NavigationState.EditingState.CoreMaskEditing)
         {
            return qaqc.coreMaskCompleted ?? false;
         }

         return true;
      }

      /// <summary>
      /// Builds the resolved host with path "/" and a query such as
      /// "BoxId=&lt;id&gt;&amp;Type=CoreMaskEdit". It dispatches navigation only when that URL
      /// differs from the current one, so an already loaded page is not requested again.
      /// </summary>
      private void SetMaskUri(string boxId, NavigationState.EditingState editingState)
      {
         var type = this.GetUriType(editingState);

         var uriBuilder = new UriBuilder(_webAppHostResolver.Host.OriginalString)
         {
            Path = "/",
            Query = "BoxId=" + boxId + "&Type=" + type
         };

         if (WebsiteViewModel.NavigationUrl != uriBuilder.Uri.AbsoluteUri)
         {
            this.Dispatch(new Components.Website.Messages.NavigateToUrl(uriBuilder.Uri, false));
         }
      }

      /// <summary>
      /// Maps the editing mode to the Type value in the editor URL; unknown modes give "Error".
      /// </summary>
      private string GetUriType(NavigationState.EditingState editingState)
      {
         switch (editingState)
         {
            case NavigationState.EditingState.BoxMaskEditing:
               return "BoxMaskEdit";
            case NavigationState.EditingState.CoreMaskEditing:
               return "CoreMaskEdit";
            default:
               return "Error";
         }
      }

      /// <summary>
      /// Deletes the box's auto-save folder, then reports the scene's end with its masking type,
      /// names and, when known, the core length as telemetry dimensions. This runs before
      /// base.OnClose.
      /// </summary>
      public override void OnClose()
      {
         _autoSaveFolderDeleter.DeleteFolder(ImageMaskProductMetaData.Folder(this.BoxId));
         var dimensions = new Dictionary<string, IComparable>();
         dimensions.Add("Masking Type",_editingState.ToString());
         dimensions.Add("Project",this.ProjectName);
         dimensions.Add("Borehole",this.BoreholeName);
         dimensions.Add("Box",this.BoxName);
         if(CoreLength.HasValue)
         {
            dimensions.Add("Core Length",CoreLength.Value);
         }
         this.Dispatch(TelemetryActionCreator.StopScene("Tray Mask Editor",dimensions));
         base.OnClose();
      }
   }
}
