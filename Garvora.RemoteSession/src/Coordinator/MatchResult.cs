namespace Garvora.RemoteSession.Coordinator
{
    /// <summary>Outcome of a proximity request: parked or a session was made.</summary>
    public abstract record MatchResult
    {
        /// <summary>Parked; <paramref name="ExpiresAt"/> is unix seconds.</summary>
        public sealed record Waiting(string WaitId, long ExpiresAt) : MatchResult;

        /// <summary>A session was made; <paramref name="Handle"/> is the host's one-shot.</summary>
        public sealed record Matched(RemoteSessionInfo Session, string Handle) : MatchResult
        {
            /// <summary>
            /// Prints only the session id, so Handle and the other session fields stay out of any
            /// text built from ToString.
            /// </summary>
            public override string ToString() => "Matched { Session = " + Session.Id + " }";
        }

        /// <summary>The park lapsed.</summary>
        public sealed record Expired : MatchResult;

        /// <summary>The park was cancelled.</summary>
        public sealed record Cancelled : MatchResult;
    }
}
