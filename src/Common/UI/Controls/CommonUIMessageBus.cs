/*
 * Gives the process one shared MessageBus, created on first use, with helpers that publish the two
 * parameterless UI messages declared below. Subscribers must use the same Instance.Bus to receive
 * them.
 */
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public class CommonUIMessageBus
    {
        /// <summary>
        /// Volatile makes the unlocked null check see an instance only after it is fully built.
        /// </summary>
        private static volatile CommonUIMessageBus instance;
        private static object syncRoot = new object();

        public MessageBus Bus;

        private CommonUIMessageBus()
        {
            Bus = new MessageBus();
        }

        public static CommonUIMessageBus Instance
        {
            get
            {
                // The lock is taken only while the instance is missing, and the second check stops
                // two threads from each creating one.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new CommonUIMessageBus();
                        }
                    }
                }

                return instance;
            }
        }

        public void PublishAlignPopupsMessage()
        {
            Bus.Publish<CommonUIAlignPopupsMessage>(new CommonUIAlignPopupsMessage());
        }

        public void PublishMinimizeWindowMessage()
        {
            Bus.Publish<CommonUIMinimizeWindowMessage>(new CommonUIMinimizeWindowMessage());
        }
    }

    public class CommonUIAlignPopupsMessage : TMessage
    {
        public CommonUIAlignPopupsMessage()
        {
        }
    }

    public class CommonUIMinimizeWindowMessage : TMessage
    {
        public CommonUIMinimizeWindowMessage()
        {

        }
    }

}
