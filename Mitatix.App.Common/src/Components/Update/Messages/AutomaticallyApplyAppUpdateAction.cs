/*
 * Asks the middleware to apply an available update on its own, unless a future NextUpdateTime
 * pauses automatic updates.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Update.Messages
{
    public class AutomaticallyApplyAppUpdateAction : Message
    {
        public const string Type = "AutomaticallyApplyAppUpdateAction";
        
        public AutomaticallyApplyAppUpdateAction() : base(Type)
        {
            
        }
    }
}
