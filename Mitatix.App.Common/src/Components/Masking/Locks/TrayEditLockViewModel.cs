/*
 * Store-bound view model whose Update override ignores every AppState it receives.
 */
namespace Mitatix.App.Common.Components.Masking.Locks
{
    using Mitatix.App.Common.Redux;

    public class TrayEditLockViewModel : MvxComponent<AppState>
    {
        public TrayEditLockViewModel(IStore<AppState> store) : base(store)
        {
        }

        protected override void Update(AppState state)
        {
        }
    }
}
