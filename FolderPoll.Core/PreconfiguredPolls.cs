/*
 * Maps an Addin value to a built-in set of poll configurations. One provider per supported addin
 * is created in a static field and reused by every call. Get switches on the addin and forwards to
 * that provider's GetPollConfigurations. Values it does not match get an empty sequence.
 */
#region

using System.Collections.Generic;
using System.Linq;
using FolderPoll.Shared;

#endregion

namespace FolderPoll.Core
{
    public static class PreconfiguredPolls
    {
        /// <summary>
        /// Static readonly fields are initialized once, before the class is first used, so every
        /// Get call shares these provider instances.
        /// </summary>
        private static readonly KaleidoWorkoutPolls kaleido20WorkoutPolls = new KaleidoWorkoutPolls();

        private static readonly DefaultPollProvider kaleido20Polls = new DefaultPollProvider();

        private static readonly Kaleido30Polls kaleido30Polls = new Kaleido30Polls();

        private static readonly Kaleido40Polls kaleido40Polls = new Kaleido40Polls();

        private static readonly Kaleido41Polls kaleido41Polls = new Kaleido41Polls();

        private static KaleidoWorkoutPolls Kaleido20Workout => kaleido20WorkoutPolls;

        private static DefaultPollProvider Kaleido20 => kaleido20Polls;

        private static Kaleido30Polls Kaleido30 => kaleido30Polls;

        private static Kaleido40Polls Kaleido40 => kaleido40Polls;

        private static Kaleido41Polls Kaleido41 => kaleido41Polls;

        public static IEnumerable<FolderPollPoll> Get(Addin addIn)
        {
            switch (addIn)
            {
                case Addin.KaleidoWorkout:
                    return Kaleido20Workout.GetPollConfigurations();
                case Addin.Kaleido20NormeRexAnalysis:
                    return Kaleido20.GetPollConfigurations();
                case Addin.Kaleido30NormeRexAnalysis:
                    return Kaleido30.GetPollConfigurations();
                case Addin.Kaleido40NormeRexAnalysis:
                    return Kaleido40.GetPollConfigurations();
                case Addin.Kaleido41NormeRexAnalysis:
                    return Kaleido41.GetPollConfigurations();
            }

            // Reached for any Addin value without a case above. Callers receive an empty sequence
            // rather than null, so they can enumerate the result without a check.
            return Enumerable.Empty<FolderPollPoll>();
        }
    }
}
