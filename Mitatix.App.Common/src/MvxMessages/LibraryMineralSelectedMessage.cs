/*
 * Carries the MineralSpectra chosen from a library through the MvvmCross messenger. The value is
 * fixed at construction.
 */
using MvvmCross.Plugins.Messenger;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace Mitatix.App.Common.MvxMessages
{
    public class LibraryMineralSelectedMessage : MvxMessage
    {
        public LibraryMineralSelectedMessage(object sender, MineralSpectra mineralSpectra) : base(sender)
        {
            Mineral = mineralSpectra;
        }

        public MineralSpectra Mineral { get; }
    }
}
