/*
 * Tests the app's AutoMapper setup. A startup state produced by the model's reducer is mapped
 * through the static Mapper, which the Shell's Initialize configured. MapOnlyIfChanged is also
 * tested on a private mapper: a destination member is set only when the source value differs.
 * Destination counts its setter calls so each case can be checked.
 */
using System;
using AutoMapper;
using Mitatix.App.Common;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Platform;
using Xunit;

namespace Mitatix.Tests.Common
{
    public class MapOnlyIfChangedTests
    {
        [Fact]
        public void The_startup_state_maps_onto_the_startup_screen()
        {
            using (new Shell())
            {
                var screen = Mvx.IocConstruct<UpdateServiceReduxComponent>();
                // Reduces from the default model with a LocateOfflineStorageFailed message, giving
                // a state whose flag the screen must show.
                var state = Model.Reduce(default(Model), new Messages.LocateOfflineStorageFailed(new Exception("no folder")));

                Mapper.Map(state, screen);

                Assert.Equal(state.Status, screen.Status);
                Assert.True(screen.FailedToLocateOfflineStorageRootPath);
            }
        }

        [Theory]
        [InlineData("same", "same", false)]
        [InlineData("new", "old", true)]
        [InlineData(null, "old", true)]
        [InlineData(null, null, false)]
        public void A_member_is_written_only_when_its_value_differs(string source, string destination, bool written)
        {
            // A separate mapper configuration, so the static Mapper set up by the app is left as
            // it is.
            var mapper = new MapperConfiguration(cfg => MitatixMvxApp.MapOnlyIfChanged(cfg.CreateMap<Source, Destination>())).CreateMapper();
            var target = new Destination(destination);

            mapper.Map(new Source { Name = source }, target);

            // Equal strings, or null on both sides, give no write. Differing values, including
            // null over "old", give exactly one write.
            Assert.Equal(written, target.Writes == 1);
            Assert.Equal(source, target.Name);
        }

        private class Source
        {
            public string Name { get; set; }
        }

        private class Destination
        {
            private string _name;
            /// <summary>
            /// The constructor sets the field directly, so the starting value does not count as a
            /// write.
            /// </summary>
            public Destination(string name) { _name = name; }
            public int Writes { get; private set; }
            public string Name { get => _name; set { _name = value; Writes++; } }
        }
    }
}
