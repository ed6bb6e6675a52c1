/*
 * View model for a tutorial bubble's content. It holds the message text, an optional UI element
 * and the tutorial tag, raising a change notification for each, and exposes a close command that
 * hands the tag to TutorialManager. Disposing it also disposes the content element's data context
 * when that context is disposable.
 */
using Keysight.BenchVue.Common.TypeSystem;
using System;
using System.Windows;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.Tutorial
{
    public class TutorialContent : ModelBase
    {
        private string _Message;
        private ICommand _CloseMessageCommand;
        private UIElement _Content;
        /// <summary>
        /// A plain field with no change notification; TutorialInfo copies its key here.
        /// </summary>
        public string ContentKey;
        private string _Tag;

        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                _Message = value;
                RaiseChanged(() => Message);
            }
        }

        /// <summary>
        /// Created on first read and reused; the command parameter is ignored.
        /// </summary>
        public ICommand CloseMessageCommand
        {
            get
            {
                if (_CloseMessageCommand == null)
                {
                    _CloseMessageCommand = new RelayCommand(param =>
                    {
                        HandleCloseMessageCommand();
                    });
                }
                return _CloseMessageCommand;
            }
        }
        /// <summary>
        /// Closes the tutorial identified by this content's Tag through the TutorialManager
        /// singleton.
        /// </summary>
        public void HandleCloseMessageCommand()
        {
            TutorialManager.Instance.CloseTutorialTag(Tag, false);
        }

        public UIElement Content
        {
            get { return _Content; }
            set
            {
                _Content = value;
                RaiseChanged(() => Content);
            }
        }
        
        public string Tag
        {
            get { return _Tag; }
            set
            {
                _Tag = value;
                RaiseChanged(() => Tag);
            }
        }
        /// <summary>
        /// Sets a fixed message; ContentKey is not read.
        /// </summary>
        public void ReadContent()
        {
            Message = "Content for the message!";
        }
        /// <summary>
        /// A non-null Content must be a FrameworkElement here, because it is cast directly to reach
        /// its DataContext. base.OnDispose runs last.
        /// </summary>
        protected override void OnDispose()
        {
            if(Content != null)
            {
                if(((FrameworkElement)Content).DataContext is IDisposable)
                {
                    ((IDisposable)((FrameworkElement)Content).DataContext).Dispose();
                }
            }
            base.OnDispose();
        }

    }
}
