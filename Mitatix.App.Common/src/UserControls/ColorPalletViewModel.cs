/*
 * A store-connected component over AppState whose Update override ignores every state change, so
 * it keeps no state derived from the store.
 */
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.UserControls
{
    public class ColorPalletViewModel : MvxComponent<AppState>
    {
        public ColorPalletViewModel(IStore<AppState> store) : base(store)
        {
        }

        protected override void Update(AppState state)
        {
        }
    }
}
