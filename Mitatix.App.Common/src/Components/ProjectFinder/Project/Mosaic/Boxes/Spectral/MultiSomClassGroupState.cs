/*
 * Holds the Redux-style state for one multi-SOM class group, including where its downloaded
 * spectral files are stored locally. Reduce changes this same instance in place. It returns the
 * instance untouched for download messages from other jobs or class groups and for message types
 * it does not handle. When a download job completes, its four file references are parsed into a
 * file-group id, a file id and a numeric date, stored in the short serialized properties, and
 * rebuilt into paths by LH, LD, SH and SD for the local data source. LastUpdated moves forward on
 * completion and on every library-info message, which makes the data source drop its cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.SpectralOperations;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral
{
	/// <summary>
	/// Adds network status and stored file locations to the class group. Plain properties are
	/// serialized; members marked JsonIgnore are derived or kept only at runtime.
	/// </summary>
	public class MultiSomClassGroupState : MultiSomClassGroup, INetworkState
	{
		public MultiSomClassGroupState(Sensor sensor, SomLevel somLevel) : base(sensor, somLevel)
		{
		}

		public string ErrorMessage { get; set; }

		public string BoxLibraryInfoErrorMessage { get; set; }

		public DateTime? LastUpdated { get; set; }

		public bool IsFetching { get; set; }
		/// <summary>
		/// LDate and SDate are written to JSON as Unix timestamps.
		/// </summary>
		[JsonConverter(typeof(UnixDateTimeConverter))]
		public DateTime? LDate { get; set; }
		[JsonConverter(typeof(UnixDateTimeConverter))]
		public DateTime? SDate { get; set; }
		public string LFG { get; set; }
		public string LHF { get; set; }
		public long LHFD { get; set; }
		public string LDF { get; set; }
		public long LDFD { get; set; }
		public string SFG { get; set; }
		public string SHF { get; set; }
		public long SHFD { get; set; }
		public string SDF { get; set; }
		public long SDFD { get; set; }

		/// <summary>
		/// Downloaded checks only the two library date fields; the SOM files do not affect it.
		/// </summary>
		[JsonIgnore] public bool Downloaded => LHFD > 0 && LDFD > 0;
		[JsonIgnore] public IList<SOMFileGroup> BoxLibraryInfo { get; set; }
		[JsonIgnore] public string LH => GetPath(LFG, LHF, LHFD);
		/// <summary>
		/// The library data path reuses the library header's group (LFG), because the reducer
		/// stores a group id only from the header. SD reuses SFG in the same way.
		/// </summary>
		[JsonIgnore] public string LD => GetPath(LFG, LDF, LDFD);
		[JsonIgnore] public string SH => GetPath(SFG, SHF, SHFD);
		[JsonIgnore] public string SD => GetPath(SFG, SDF, SDFD);

		
		/// <summary>
		/// Returns null when the file group, the file or a positive date is missing, which the
		/// data source treats as "not downloaded". For example, group "g", file "f" and date 5 give
		/// ".../filegroup/g/file/f/data_5".
		/// </summary>
		private string GetPath(string fileGroup, string file, long? date)
		{
			if (date == null || date <= 0 || string.IsNullOrEmpty(fileGroup) || string.IsNullOrEmpty(file))
				return null;
			return $"Mitatix//filemanagement/v1/filegroup/{fileGroup}/file/{file}/data_{date}";
		}

		private static parseURL parseUrl(string url)
		{
			// The groups capture what lies between the fixed segments, so
			// ".../filegroup/a/file/b/data_42" gives "a", "b" and 42. With no match the date group
			// is empty and long.Parse throws, which the reducer's per-file catch records as an
			// error line.
			var matched = Regex.Match(url, @"filemanagement/v1/filegroup/(.+)/file/(.+)/data_([0-9]+)");
			return new parseURL
			{
				fileGroupId = matched.Groups[1].Value.ToString(),
				fileId = matched.Groups[2].Value.ToString(),
				dateField = long.Parse(matched.Groups[3].Value),
			};
		}

		public static MultiSomClassGroupState Reduce(MultiSomClassGroupState state, Message message)
		{
			switch (message.MessageType)
			{
				case nameof(DownloadSpectralDataStarted):
					var job = message.To<DownloadSpectralDataStarted>().Job as DownloadSpectralDataForClassGroup;
					if (job == null)
						return state;
					if (job.ClassGroup.UniqueId != state.UniqueId)
						return state;
					// Starting a download for this group clears both error texts, so old errors do
					// not show while fetching.
					state.IsFetching = true;
					state.ErrorMessage = null;
					state.BoxLibraryInfoErrorMessage = null;
					return state;

				case nameof(BoxDownloadJobCompleted):
					var completedMessage = message.To<BoxDownloadJobCompleted>();
					
					var completedJob = completedMessage.Job as DownloadSpectralDataForClassGroup;
					if (completedJob == null)
						return state;
					if (completedJob.ClassGroup.UniqueId != state.UniqueId)
						return state;
			
					state.IsFetching = false;
					// The four files are handled independently. A missing reference or a parse
					// failure adds a line here and leaves that file's parsed id and date fields as
					// they were, while the other files still update.
					var errorMessages = new StringBuilder();

					if (completedJob.Exception != null)
						errorMessages.AppendLine(completedJob.Exception.NiceMessage());

					if (completedJob.LibraryHeader == null)
						errorMessages.AppendLine("Library Header is null");
					else
					{
						try
						{
							// Path is awaited synchronously with no cancellation, because the
							// reducer itself is synchronous.
							var u = completedJob.LibraryHeader.Path(System.Threading.CancellationToken.None).Result;
							var res = parseUrl(u);
							state.LFG = res.fileGroupId;
							state.LHF = res.fileId;
							state.LHFD = res.dateField;
						}
						catch (Exception e)
						{
							errorMessages.AppendLine("Error processing Library Header: " + e.Message);
						}
					}
					if (completedJob.LibraryData == null)
						errorMessages.AppendLine("Library Data is null");
					else
					{
						try
						{
							// LDate keeps the file's modification time. It is separate from the
							// numeric date taken from the path, which GetPath uses.
							state.LDate = completedJob.LibraryData.DateModified;
							var res = parseUrl(completedJob.LibraryData.Path(System.Threading.CancellationToken.None).Result);
							state.LDF = res.fileId;
							state.LDFD = res.dateField;
						}
						catch (Exception e)
						{
							errorMessages.AppendLine("Error processing Library Data: " + e.Message);
						}
					}

					if (completedJob.SomHeader == null)
						errorMessages.AppendLine("Som Header is null");
					else
					{
						try
						{
							var res = parseUrl(completedJob.SomHeader.Path(System.Threading.CancellationToken.None).Result);
							state.SFG = res.fileGroupId;
							state.SHF = res.fileId;
							state.SHFD = res.dateField;
						}
						catch (Exception e)
						{
							errorMessages.AppendLine("Error processing Som Header: " + e.Message);
						}
					}
					if (completedJob.SomData == null)
						errorMessages.AppendLine("Som Data is null");
					else
					{
						try
						{
							// SDate is set before parsing, so it changes even if the path then
							// fails to parse.
							state.SDate = completedJob.SomData.DateModified;
							var res = parseUrl(completedJob.SomData.Path(System.Threading.CancellationToken.None).Result);
							state.SDF = res.fileId;
							state.SDFD = res.dateField;
						}
						catch (Exception e)
						{
							errorMessages.AppendLine("Error processing Som Data: " + e.Message);
						}
					}
					// Set even when some files failed, so the data source's next Load drops
					// whatever it had cached.
					state.LastUpdated = completedMessage.CompletedAt;
					var msg = errorMessages.ToString().Trim();
					// ErrorMessage is replaced only when there is something to report; the start
					// message already cleared it.
					if (!string.IsNullOrEmpty(msg))
						state.ErrorMessage = msg;
					return state;

				case nameof(FetchAllBoxLibraryInfoForBoxSuccess):
					var success = message.To<FetchAllBoxLibraryInfoForBoxSuccess>();
					// Library info is keyed by sensor and SOM level. The first key matching this
					// group is used; with no match, the list and LastUpdated stay as they were.
					var match = success.AllBoxLibraryInfo.Keys.FirstOrDefault(x => x.Sensor == state.Sensor && x.SomLevel == state.SomLevel);
					if (match != null)
					{
						var somFileGroups = success.AllBoxLibraryInfo[match];
						state.BoxLibraryInfo = somFileGroups.ToList();
						state.LastUpdated = DateTime.Now;
					}
					return state;

				case nameof(FetchAllBoxLibraryInfoForBoxStarted):
					message.To<FetchAllBoxLibraryInfoForBoxStarted>();
					state.BoxLibraryInfoErrorMessage = null;
					state.LastUpdated = DateTime.Now;
					return state;

				// A failure keeps the download ErrorMessage and stores its text only in
				// BoxLibraryInfoErrorMessage.
				case nameof(FetchAllBoxLibraryInfoForBoxFailure):{
						var failure = message.To<FetchAllBoxLibraryInfoForBoxFailure>();
						state.BoxLibraryInfoErrorMessage = failure.Exception.NiceMessage();
						state.LastUpdated = DateTime.Now;
						return state;
					}
			}
			return state;
		}

		/// <summary>
		/// Clears only the two error texts; fetch status and file fields are kept.
		/// </summary>
		internal void ClearExceptions()
		{
			ErrorMessage = null;
			BoxLibraryInfoErrorMessage = null;
		}

		/// <summary>
		/// Holds the three values that parseUrl extracts from a file path.
		/// </summary>
		private struct parseURL
		{
			public string fileGroupId;
			public string fileId;
			public long dateField;
		}
	}
}
