/*
 * Holds the shared state of a navigation item: display text, an enum reason, an enabled, disabled
 * or hidden activation, and a payload with its runtime type.
 */
using System;

namespace PCLTools.Navigation
{
    public abstract class NaviItemBase
    {
        public enum ActivationE { Enabled, Disabled, Hidden };
        public string Key { get; set; }
        public string Text { get; set; }
        public Enum Reason { get; set; }
        public ActivationE Activation { get; set; }
        public object Data { get; set; }
        public Type DataType { get; set; }

        protected NaviItemBase(string item, System.Enum reason, ActivationE activation, object data = null)
        {
            Key = "-1";
            Text = item;
            Reason = reason;
            Activation = activation;
            // Without data the text becomes the payload, so DataType is string.
            if (data == null)
                Data = Text;
            else
                Data = data;
            DataType = Data.GetType();
        }

    }
}
