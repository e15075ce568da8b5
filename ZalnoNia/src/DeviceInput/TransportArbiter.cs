namespace ZalnoNia.DeviceInput
{
    /// <summary>
    /// Decides who owns the transport: scrub wins over shuttle (a Scrub request takes over
    /// from the Shuttle owner, so after TryAcquire(Scrub) the owner is Scrub).
    /// </summary>
    public class TransportArbiter
    {
        public enum OwnerKind
        {
            None,
            Scrub,
            Shuttle
        }

        public OwnerKind Owner { get; private set; }

        public bool TryAcquire(OwnerKind who)
        {
            // Taking ownership is idempotent for the current owner.
            if (Owner == OwnerKind.None || Owner == who)
            {
                Owner = who;
                return true;
            }
            // Only scrub can preempt, and only from shuttle. A shuttle request while scrub owns
            // the transport fails.
            if (who == OwnerKind.Scrub && Owner == OwnerKind.Shuttle)
            {
                Owner = OwnerKind.Scrub;
                return true;
            }
            return false;
        }

        public void Release(OwnerKind who)
        {
            // Ignored unless the caller owns the transport. A shuttle that scrub has preempted
            // cannot clear scrub's ownership when it releases.
            if (Owner == who)
                Owner = OwnerKind.None;
        }
    }
}
