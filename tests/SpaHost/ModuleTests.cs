/*
 * Drives the SPA host's HTTP endpoints through a SpaHostSite: commands posted to "command/<name>",
 * the image product route with GET, PUT and POST of multipart parts, and the static site root.
 * Each test builds a new site, seeds its doubles with store state, online products or an upload
 * reply, and sends requests through site.Client. It then checks status codes, media types and
 * bodies along with what the doubles recorded, such as handled messages and uploads.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using Mitatix.App.Common.Components;
using Xunit;

namespace Mitatix.Tests.SpaHost
{
    public class ModuleTests
    {
        /// <summary>
        /// A path relative to the site; the downloader and uploader see it with
        /// "filemanagement/v1/" in front, and sensor 2 and product 4 arrive as Sensor.Swir and 4 in
        /// the upload metadata.
        /// </summary>
        private const string Product = "imageproduct/box/SpaBox1/sensor/2/product/4";

        [Fact]
        public async Task GoBackCommand_WhileEditingABoxMask_HandsTheDiscardMessageToTheShell()
        {
            using (var site = new SpaHostSite())
            {
                // BoxMaskEditing is the state in which GoBack maps to a discard message.
                site.Store.State.NavigationState = new NavigationState("C1", "SpaProject1", "SpaHole1", "SpaBox1", NavigationState.EditingState.BoxMaskEditing);

                // A lower-case "goback" still reaches the command that the commands query lists as
                // "command/GoBack".
                var response = await site.Client.PostAsync(site.Url("command/goback"), null);

                Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
                // Single() requires that exactly one message was handed to the shell.
                Assert.Equal("DiscardChangesToBoxMask", site.Commands.Handled.Single().MessageType);
            }
        }

        /// <summary>An unknown command, or GoBack with nothing being edited, fails with a 500 and hands nothing on.</summary>
        [Theory]
        [InlineData("Save", NavigationState.EditingState.BoxMaskEditing)]
        [InlineData("GoBack", NavigationState.EditingState.None)]
        public async Task Command_UnknownOrWithoutMessage_Gives500(string command, NavigationState.EditingState editing)
        {
            using (var site = new SpaHostSite())
            {
                // In the "Save" row the box mask is being edited, so the 500 comes from the
                // unknown name; in the "GoBack" row it comes from nothing being edited.
                site.Store.State.NavigationState = new NavigationState("C1", "SpaProject1", "SpaHole1", "SpaBox1", editing);

                var response = await site.Client.PostAsync(site.Url("command/" + command), null);

                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.StartsWith("<h1>500 Internal Server Error</h1>", await response.Content.ReadAsStringAsync());
                Assert.Empty(site.Commands.Handled);
            }
        }

        [Fact]
        public async Task ImageProduct_PutThenGet_GivesTheAutoSavedMaskAsPng()
        {
            using (var site = new SpaHostSite())
            {
                // The online product is seeded so that the GET after the PUT shows the auto-saved
                // mask winning over it.
                site.Online.Products["filemanagement/v1/" + Product] = Encoding.UTF8.GetBytes("online");

                // PUT auto-saves the "mask" part, and its reply body is "Done".
                var put = await site.Client.PutAsync(site.Url(Product), SpaHostSite.Parts(Tuple.Create("mask", "edited mask")));
                var get = await site.Client.GetAsync(site.Url(Product));

                Assert.Equal("Done", await put.Content.ReadAsStringAsync());
                Assert.Equal(HttpStatusCode.OK, get.StatusCode);
                // Served as PNG even though the converter passes bytes unchanged, so the body is
                // still the text that was put.
                Assert.Equal("image/png", get.Content.Headers.ContentType.MediaType);
                Assert.Equal("edited mask", await get.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task ImageProduct_Get_WithoutAutoSaveGivesTheOnlineProductElse404()
        {
            using (var site = new SpaHostSite())
            {
                site.Online.Products["filemanagement/v1/" + Product] = Encoding.UTF8.GetBytes("online");

                var online = await site.Client.GetAsync(site.Url(Product));
                // Product 5 is neither auto-saved nor online, so the downloader throws and the
                // host answers 404.
                var missing = await site.Client.GetAsync(site.Url("imageproduct/box/SpaBox1/sensor/2/product/5"));

                Assert.Equal("online", await online.Content.ReadAsStringAsync());
                Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            }
        }

        [Fact]
        public async Task ImageProduct_Post_UploadsWithReviewDetailsAndAnswersWithTheServicesReply()
        {
            using (var site = new SpaHostSite())
            {
                // The service's status, content type and body are expected back unchanged.
                site.Uploads.Reply = new HttpResponseMessage(HttpStatusCode.Created) { Content = new StringContent("{\"ok\":1}", Encoding.UTF8, "application/json") };

                // "qaqcState" "True" becomes true, "duration" "42" becomes 42, and "complete"
                // "maybe" is not a boolean, so it ends up null.
                var response = await site.Client.PostAsync(site.Url(Product), SpaHostSite.Parts(
                    Tuple.Create("mask", "final mask"), Tuple.Create("reason", "fixed edge"), Tuple.Create("qaqcState", "True"),
                    Tuple.Create("complete", "maybe"), Tuple.Create("duration", "42")));

                Assert.Equal(HttpStatusCode.Created, response.StatusCode);
                Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
                Assert.Equal("{\"ok\":1}", await response.Content.ReadAsStringAsync());
                var upload = site.Uploads.Uploads.Single();
                Assert.Equal("filemanagement/v1/" + Product, upload.Item1);
                Assert.Equal("final mask", Encoding.UTF8.GetString(upload.Item2));
                var meta = upload.Item3;
                Assert.Equal(Tuple.Create("SpaBox1", Sensor.Swir, 4, "fixed edge", (bool?)true, (bool?)null, (long?)42),
                    Tuple.Create(meta.boxId, meta.sensorId, meta.productId, meta.reason, meta.qaqcStatus, meta.complete, meta.duration));
            }
        }

        /// <summary>An upload or auto-save without a "mask" part fails with a 500 and stores nothing.</summary>
        [Theory]
        [InlineData("POST")]
        [InlineData("PUT")]
        public async Task ImageProduct_WithoutMaskPart_Gives500(string method)
        {
            using (var site = new SpaHostSite())
            {
                // The request has only a "reason" part and no "mask" part.
                var request = new HttpRequestMessage(new HttpMethod(method), site.Url(Product)) { Content = SpaHostSite.Parts(Tuple.Create("reason", "no mask")) };

                var response = await site.Client.SendAsync(request);
                // Nothing is online for this product, so a 404 here also shows that the failed PUT
                // left no auto-save behind.
                var get = await site.Client.GetAsync(site.Url(Product));

                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Empty(site.Uploads.Uploads);
                Assert.Equal(HttpStatusCode.NotFound, get.StatusCode);
            }
        }

        /// <summary>The site root and its file are the single-page app's index.html from wwwroot, open to the site's own origin only.</summary>
        [Theory]
        [InlineData("")]
        [InlineData("index.html")]
        public async Task StaticContent_ServesIndexHtmlFromWwwroot(string path)
        {
            using (var site = new SpaHostSite())
            {
                // The scheme, host and port of site.Host, with no path, which is the form an
                // Origin header takes.
                var ownOrigin = site.Host.GetLeftPart(UriPartial.Authority);
                var response = await site.Client.SendAsync(new HttpRequestMessage(HttpMethod.Get, site.Url(path)) { Headers = { { "Origin", ownOrigin } } });
                // A request from a foreign origin is still served, but the test expects it to
                // carry no Access-Control-Allow-Origin header.
                var fromElsewhere = await site.Client.SendAsync(new HttpRequestMessage(HttpMethod.Get, site.Url(path)) { Headers = { { "Origin", "http://elsewhere.example" } } });

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
                Assert.Contains("<title>SPA host</title>", await response.Content.ReadAsStringAsync());
                // The header echoes the site's own origin, and it appears exactly once.
                Assert.Equal(ownOrigin, response.Headers.GetValues("Access-Control-Allow-Origin").Single());
                Assert.Equal(HttpStatusCode.OK, fromElsewhere.StatusCode);
                Assert.False(fromElsewhere.Headers.Contains("Access-Control-Allow-Origin"));
            }
        }
    }
}
