// Stand-in for Nancy's StreamResponse, written from its callers in Mitatix.App.SPA.Host: the body is
// the stream the source gives when the response is written, copied from its current position and
// then disposed.
using System;
using System.IO;

namespace Nancy.Responses
{
    public class StreamResponse : Response
    {
        public StreamResponse(Func<Stream> source, string contentType)
        {
            ContentType = contentType;
            Contents = output =>
            {
                using (var stream = source())
                {
                    stream.CopyTo(output);
                }
            };
        }
    }
}
