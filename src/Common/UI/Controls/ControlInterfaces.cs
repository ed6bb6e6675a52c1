/*
 * Declares the shapes shared by dashboard controls: a control and its property panel each carry a
 * banner, control type and integer key, and holders pair one of them with that same type and key,
 * so a control, its properties and their holders can be matched by key.
 */
namespace Keysight.BenchVue.Common.UI.Controls
{
    internal interface IButton2AddControl
    {
        enumControlType ControlType { get; set; }

        int UniqueKey { get; set; }
    }

    /// <summary>
    /// Every member but TopBanner, ParamChangedHandler and DisposeMe also appears on
    /// IControlProperties, which has TopBanner and DisposeMe too; only IControl takes
    /// parameter-change notifications.
    /// </summary>
    internal interface IControl : ILoader
    {
        string TopBanner { get; set; }

        enumControlType ControlType { get; set; }

        int UniqueKey { get; set; }

        /// <summary>
        /// Its signature matches ParamChangedDelegate in ControlTypes, so this method can be passed
        /// wherever that delegate is expected.
        /// </summary>
        void ParamChangedHandler(Loader loader);

        void DisposeMe();
    }

    internal interface IControlHolder
    {
        BaseControl Control { get; set; }

        enumControlType ControlType { get; set; }

        int UniqueKey { get; set; }

        bool IsResizable { get; set; }

        /// <summary>
        /// Takes a CallbackOnDlgClose and, below, a ControlClicked; both delegates receive only the
        /// sender object.
        /// </summary>
        void RegisterForCallBackOnClose(CallbackOnDlgClose obCallbackOnDlgClose);

        void RegisterForControlClicked(ControlClicked obControlClicked);

        /// <summary>
        /// Same signature as the DrawingPatternChanged delegate, so it can be bound to that
        /// delegate directly.
        /// </summary>
        void DrawingPatternChanged(bool isAuto);

        void ParamChangedHandler(Loader loader);
    }

    internal interface IControlProperties : ILoader
    {
        string TopBanner { get; set; }

        enumControlType ControlType { get; set; }

        int UniqueKey { get; set; }

        void DisposeMe();
    }

    internal interface IControlPropertiesHolder
    {
        BaseCtrlProperties ControlProperties { get; set; }

        enumControlType ControlType { get; set; }

        int UniqueKey { get; set; }
    }

    /// <summary>
    /// The only public interface here; the others are internal and can only be used inside this
    /// assembly.
    /// </summary>
    public interface ILoader
    {
        Loader Loader { get; set; }
    }
}
