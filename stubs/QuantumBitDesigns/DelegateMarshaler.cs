// Stand-in for QuantumBitDesigns' DelegateMarshaler (not served by NuGet): runs a delegate on the
// thread that created the marshaler, through that thread's WPF Dispatcher; Invoke waits for it,
// BeginInvoke does not. Called from that thread itself, Invoke runs the delegate at once.
using System;
using System.Windows.Threading;

namespace QuantumBitDesigns.Threading
{
    public class DelegateMarshaler
    {
        readonly Dispatcher m_Dispatcher;

        DelegateMarshaler(Dispatcher dispatcher)
        {
            m_Dispatcher = dispatcher;
        }

        public static DelegateMarshaler Create()
        {
            return new DelegateMarshaler(Dispatcher.CurrentDispatcher);
        }

        public void Invoke<T>(Action<T> action, T arg)
        {
            if (m_Dispatcher.CheckAccess())
                action(arg);
            else
                m_Dispatcher.Invoke(action, arg);
        }

        public void Invoke<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            if (m_Dispatcher.CheckAccess())
                action(arg1, arg2);
            else
                m_Dispatcher.Invoke(action, arg1, arg2);
        }

        public void BeginInvoke<T>(Action<T> action, T arg)
        {
            m_Dispatcher.BeginInvoke(action, arg);
        }
    }
}
