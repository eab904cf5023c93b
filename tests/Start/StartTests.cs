using System;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Threading;
using MicroServices;
using Mitatix.App;
using Mitatix.App.Common.Components.Login;
using Mitatix.App.Common.ViewModels;
using Xunit;

namespace Mitatix.Tests.Start
{
    public class StartTests
    {
        [Fact]
        public void TheStartShowsTheStartupScreenAndThenTheLogin()
        {
            var data = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/MicroServices/data"));
            var url = Loopback.FreeUrl();

            using (var server = new MicroServiceServer(url + "/", DocumentStore.Load(data), SignInService.Load(data)))
            {
                server.Start();
                var settings = StartSettings.From(new NameValueCollection
                {
                    { "MicroServiceEndpoint", url },
                    { "WebAppHost", "http://127.0.0.1:5006/" },
                    { "DataFolder", Path.Combine(Path.GetTempPath(), "mitatix-start-" + Guid.NewGuid()) },
                });

                // AutoMapper's static Mapper takes one Initialize a process; other tests' apps ran before.
                AutoMapper.Mapper.Reset();
                var presenter = Startup.Run(settings, null, () => { });
                Assert.IsType<UpdateServiceReduxComponent>(presenter.Shown[0].Key);

                // The startup screen goes on by itself once the store has run: no one is signed in.
                var deadline = DateTime.Now.AddSeconds(30);
                var frame = new DispatcherFrame();
                var timer = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Normal,
                    (s, e) => frame.Continue = presenter.Shown.Count < 2 && DateTime.Now < deadline, Dispatcher.CurrentDispatcher);
                timer.Start();
                Dispatcher.PushFrame(frame);
                timer.Stop();
                Assert.IsType<LoginViewModel>(presenter.Shown[1].Key);
            }
        }
    }
}
