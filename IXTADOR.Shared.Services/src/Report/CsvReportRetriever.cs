/*
 * Fetches a report file through the injected file-group retriever and returns it as is, as a
 * CsvParser, or as export text with a Borehole column added. Null file content yields null.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;

namespace IXTADOR.Shared.Services.Report
{
	public class CsvReportRetriever : ICsvReportRetriever
	{		
		private readonly IFileGroupFileRetriever _groupFileRetriever;

		public CsvReportRetriever(IFileGroupFileRetriever groupFileRetriever)
		{
			_groupFileRetriever = groupFileRetriever;
		}

		public async Task<CsvParser> ForBorehole(IFileKey fileKey)
		{
			var file = await _groupFileRetriever.GetFile(fileKey);
			var content = await file.ReadAsString(CancellationToken.None);
			return content == null ? null : new CsvParser(content);
		}

		public async Task<string> ForBoreholeToBeExported(IFileKey key, string boreholeName)
		{
			var file = await _groupFileRetriever.GetFile(key);
			var content = await file.ReadAsString(CancellationToken.None);
			if (content == null)
				return content;

			// CRLF is collapsed first so that a Windows break becomes one \r, not two. Lone LF and
			// NUL characters then also become row breaks.
			content = Regex.Replace(content, "\r\n", "\r");
			content = content.Replace('\n', '\r');
			content = content.Replace('\0', '\r');

			if (!content.StartsWith("borehole", StringComparison.OrdinalIgnoreCase))
			{
				// When rows are rebuilt, blank rows are dropped. Text with a single row keeps its
				// normalised breaks but gets no Borehole column. Example: "Depth,Fe\n1,2" with
				// name B1 becomes "Borehole,Depth,Fe\rB1,1,2".
				var split = content.Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
				if (split.Length > 1)
				{
					var contents = new System.Collections.Generic.List<string>();
					contents.Add("Borehole," + split[0]);
					foreach (var item in split.Skip(1))
					{
						contents.Add(boreholeName + "," + item);
					}
					content = string.Join("\r", contents);
				}
			}

			return content;
		}

		public async Task<IFile> ReportFileFor(IFileKey fileKey)
		{
			return await _groupFileRetriever.GetFile(fileKey);
		}
	}
}
