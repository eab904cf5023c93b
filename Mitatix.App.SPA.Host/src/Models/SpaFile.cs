/*
 * Wraps an already opened stream and a path as an IFile, with an optional modification date.
 * Nothing is read until one of the Read methods is called.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;

namespace Mitatix.App.SPA.Host.Models
{
    public class SpaFile : IFile
    {
        private readonly Stream _stream;
        private readonly string _path;

        public DateTime? DateModified { get; }

        public SpaFile(Stream stream, string path, DateTime? dateModified = null)
        {
            DateModified = dateModified;
            _stream = stream;
            _path = path;
        }

        public async Task<Stream> ReadAsStream(CancellationToken cancellationToken)
        {
            // Returns the held stream itself, so any read through it moves the same position that
            // ReadAsString later starts from.
            return _stream;
        }

        public async Task<string> ReadAsString(CancellationToken cancellationToken)
        {
            // Reads from the stream's current position to its end, not from the start.
            return new StreamReader(_stream).ReadToEnd();
        }

        public async Task<string> Path(CancellationToken cancellationToken)
        {
            return _path;
        }
    }
}
