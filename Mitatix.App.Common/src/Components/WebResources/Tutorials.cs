/*
 * Bindable card for one tutorial or web resource. Each setter ignores an ordinal-equal value and
 * otherwise raises change notifications. A command opens the resource's address in a closable
 * website view. Values are set directly rather than read from the store.
 */
using System;
using System.Windows.Input;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Components.Website;
using Mitatix.App.Common.Components.Website.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.WebResources
{
	public class Tutorials : MvxComponent<AppState>
	{
		public Tutorials(IStore<AppState> store) : base(store)
		{
		}

		private string title;

		public string Title
		{
			get => title;
			set
			{
				if (string.Equals(title, value, StringComparison.Ordinal))
					return;
				title = value;
				// ShowWebsiteCommand is notified too so bindings read it again; the command uses
				// Title and ResourceUrl when it runs.
				RaisePropertyChanged(() => ShowWebsiteCommand);
				RaisePropertyChanged(() => Title);
			}
		}

		private string description;

		public string Description
		{
			get => description;
			set
			{
				if (string.Equals(description, value, StringComparison.Ordinal))
					return;
				description = value;
				RaisePropertyChanged(() => Description);
			}
		}

		private string imgUrl;

		public string ImgUrl
		{
			get => imgUrl;
			set
			{
				if (string.Equals(imgUrl, value, StringComparison.Ordinal))
					return;
				imgUrl = value;
				RaisePropertyChanged(() => ImgUrl);
			}
		}

		private string resourceUrl;

		public string ResourceUrl
		{
			get => resourceUrl;
			set
			{
				if (string.Equals(resourceUrl, value, StringComparison.Ordinal))
					return;
				resourceUrl = value;
				RaisePropertyChanged(() => ShowWebsiteCommand);
				RaisePropertyChanged(() => ResourceUrl);
			}
		}

		private int displayOrder;

		public int DisplayOrder
		{
			get => displayOrder;
			set
			{
				if (displayOrder == value)
					return;
				displayOrder = value;
				RaisePropertyChanged(() => DisplayOrder);
			}
		}

		private string resourceType;

		public string ResourceType
		{
			get => resourceType;
			set
			{
				if (string.Equals(resourceType, value, StringComparison.Ordinal))
					return;
				resourceType = value;
				RaisePropertyChanged(() => ResourceType);
			}
		}

		private bool isTargetedRole;

		public bool IsTargetedRole
		{
			get => isTargetedRole;
			set
			{
				if (isTargetedRole == value)
					return;
				isTargetedRole = value;
				RaisePropertyChanged(() => IsTargetedRole);
			}
		}


		/// <summary>
		/// Each read builds a new command. Running it shows the website view model, dispatches a
		/// navigation to ResourceUrl with Title, then closes this component. ResourceUrl must be an
		/// absolute URI, since new Uri throws on null or relative text.
		/// </summary>
		public ICommand ShowWebsiteCommand
		{
			get
			{
				return new MvxCommand(() =>
				{
					ShowViewModel<WebsiteWithCloseViewModel>();
					var uri = new Uri(ResourceUrl);
					Dispatch(new NavigateToUrl(uri, true, Title));
					Close(this);
				});
			}
		}

		/// <summary>
		/// Store updates leave every property unchanged; values change only through the setters.
		/// </summary>
		protected override void Update(AppState state)
		{
			return;
		}
	}
}
