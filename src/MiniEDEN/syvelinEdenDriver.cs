/*
 * Turns the connection client's callbacks into event objects and queues them, so a caller can take
 * them one at a time with GetNextEvent. Each override of syvelinEdenTcpClientEve wraps its
 * arguments in the matching event subclass and passes it to add_event. add_event enqueues under a
 * lock on the queue, and GetNextEvent dequeues under the same lock, so producing and polling may
 * run on different threads. Every event keeps its kind and the time it was created, and its
 * ToString gives a bracketed log line.
 */
using System;
using System.Collections.Generic;

namespace eve
{
    public class syvelinEdenEvent
    {
        public enum EType
        {
            Ready,
            Connetion,
            Authentication,
            Data
        }
        public readonly EType eType;
        /// <summary>
        /// Stamped in local time when the event is built, which is when the callback fired, not
        /// when the event is polled.
        /// </summary>
        public readonly DateTime dateTime = DateTime.Now;

        public syvelinEdenEvent(EType eEventType)
        { eType = eEventType; }
    }
    public class syvelinEdenEventReady : syvelinEdenEvent
    {
        public syvelinEdenEventReady() : base(EType.Ready)
        { }
        public override String ToString()
        { return "[OnReady][" + dateTime + "][Is Ready to work]"; }
    }
    public class syvelinEdenEventState : syvelinEdenEvent
    {
        public readonly syvelinEdenTcpClient.EConnectionState eState;
        public readonly String strMessage;
        /// <summary>
        /// Label for the first bracket of ToString, such as OnConnection or
        /// OnAuthenticationResponse, supplied by the subclass.
        /// </summary>
        private readonly String m_strKind;

        public syvelinEdenEventState(EType eEventType, String strKind, syvelinEdenTcpClient.EConnectionState state, String msg) : base(eEventType)
        { m_strKind = strKind; eState = state; strMessage = msg; }
        public override String ToString()
        { return "[" + m_strKind + "][" + dateTime + "][" + eState + "][" + strMessage + "]"; }
    }
    public class syvelinEdenEventConnection : syvelinEdenEventState
    {
        public syvelinEdenEventConnection(syvelinEdenTcpClient.EConnectionState state, String msg) : base(EType.Connetion, "OnConnection", state, msg)
        { }
    }
    public class syvelinEdenEventAuthentication : syvelinEdenEventState
    {
        public syvelinEdenEventAuthentication(syvelinEdenTcpClient.EConnectionState state, String msg) : base(EType.Authentication, "OnAuthenticationResponse", state, msg)
        { }
    }
    public class syvelinEdenEventData : syvelinEdenEvent
    {
        public readonly syvelinEdenFrame frameData;

        public syvelinEdenEventData(syvelinEdenFrame oFrame) : base(EType.Data)
        { frameData = oFrame; }
        public override String ToString()
        { return "[OnMonitorFrame][" + dateTime + "][" + frameData.DumpFrameToString(-1) + "]"; }
    }

    public class syvelinEdenDriver : syvelinEdenTcpClientEve
    {
        private Queue<syvelinEdenEvent> m_queueEvents = new Queue<syvelinEdenEvent>();

        public syvelinEdenEvent GetNextEvent()
        {
            // Returns null once the queue is empty, so callers loop until null; events come out in
            // the order they arrived.
            lock (m_queueEvents)
            { return (m_queueEvents.Count > 0) ? m_queueEvents.Dequeue() : null; }
        }
        protected override void OnReady()
        { add_event(new syvelinEdenEventReady()); }
        protected override void OnConnection(syvelinEdenTcpClient.EConnectionState state, String msg)
        { add_event(new syvelinEdenEventConnection(state, msg)); }
        protected override void OnAuthenticationResponse(syvelinEdenTcpClient.EConnectionState state, String msg)
        { add_event(new syvelinEdenEventAuthentication(state, msg)); }
        protected override void OnMonitorFrame(ref syvelinEdenFrame oFrame)
        { add_event(new syvelinEdenEventData(oFrame)); }
        private void add_event(syvelinEdenEvent oEvent)
        {
            lock (m_queueEvents)
            { m_queueEvents.Enqueue(oEvent); }
        }
    }
}
