/*
 * Asynchronously exports segments to CSV without any inputs and returns a string.
 */
using System.Threading.Tasks;

namespace Mitatix.App.Common.Services.CsvExporters
{
    public interface ISegmentExporter
    {
        Task<string> Export();
    }
}
