/*
 * Writes every colour palette in ColorPaletteDisplayModel.ColorPalettes as indented camel-case
 * JSON to ColorPalettes.json in the environment's export location, then asks the environment to
 * open that location. Execute runs Export and swallows any exception, so the action dispatches no
 * message on success or on failure.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Mitatix.App.Common.Components.Developer.Actions
{
	public class ExportColourPalettesAsJson : AsyncAction<AppState>
	{
		public new const string Type = "ExportColourPalettesAsJson";
		/// <summary>
		/// Both services are resolved from the Mvx container when the action is constructed, so
		/// they must be registered before it is created.
		/// </summary>
		private readonly IEnvironment _environment = Mvx.Resolve<IEnvironment>();
        private readonly IMvxFileStore _fileStore = Mvx.Resolve<IMvxFileStore>();

		public ExportColourPalettesAsJson() : base(Type)
		{
		}

		public override async Task Execute(System.Action<Message> dispatch, System.Func<AppState> getState, CancellationToken cancellationToken)
		{
			
			try
			{
			    await Export();
			}
			catch
			{
			}
		}

		private async Task<string> Export()
		{
			string json = ConvertToJson(ColorPaletteDisplayModel.ColorPalettes);
			string filename = await Export(json);

			if(filename != null)
				_environment.Open(filename);

			return filename;
		}

		private async Task<string> Export(string json)
		{
			string destinationPath = GetDestinationPath();
			string filename = GetFileName();

			// The folder is created before the write so a missing export location does not fail
			// it; the folder path is what gets returned and later passed to Open.
			_fileStore.EnsureFolderExists(destinationPath);
		    _fileStore.WriteFile(destinationPath + "\\" + filename, json);
            return destinationPath;
		}


		private string GetDestinationPath()
		{
		    // A null export location becomes an empty string, and any " (LR)" text is removed from
		    // the path.
		    return (_environment.ExportLocation ?? "").Replace(" (LR)", "");
		}

		private static string GetFileName()
		{
            string extension = "json";
			return $"ColorPalettes.{extension}";
		}

		private static string ConvertToJson(List<ColorPaletteDisplayModel> minerals)
		{
			return JsonConvert.SerializeObject(minerals, new JsonSerializerSettings()
			{
				Formatting = Formatting.Indented,
				ContractResolver = new CamelCasePropertyNamesContractResolver()
			});
		}
	}
}
