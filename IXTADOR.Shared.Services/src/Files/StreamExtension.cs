/*
 * Turns a stream into a byte array, asynchronously or synchronously. A MemoryStream is converted
 * directly, and any other stream is copied from its current position into a temporary buffer in
 * 4096-byte chunks.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Files
{
    public static class StreamExtension
    {
		public static async Task<byte[]> ReadFully(this Stream input, CancellationToken cancellationToken)
		{
			if (input is MemoryStream)
			{
				// ToArray returns the whole buffer whatever the stream's Position is, unlike the
				// copy path below.
				return ((MemoryStream) input).ToArray();
			}

			using ( var ms = new MemoryStream() )
			{
				await input.CopyToAsync( ms, 4096, cancellationToken );
				return ms.ToArray();
			}
		}

	    public static byte[] ReadFullySync( this Stream input )
	    {
			if ( input is MemoryStream )
			{
				return ((MemoryStream)input).ToArray();
			}

			using ( var ms = new MemoryStream() )
			{
				input.CopyTo( ms, 4096);
				return ms.ToArray();
			}
		}	    
    }
}
