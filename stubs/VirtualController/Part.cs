// Stand-in for an IRC5 paint robot controller: the base of each of its parts.
namespace VirtualController
{
    /// <summary>
    /// A part of the stand-in controller (system, UAS, configuration, IO, event log, RAPID, motion, safety ...).
    /// Every class derived from it is created once by <see cref="Device"/> with the device as its only argument.
    /// </summary>
    public abstract class Part
    {
        protected readonly Device Device;

        protected Part(Device device)
        {
            Device = device;
        }

        /// <summary>
        /// Called once all parts exist, before clients are served.
        /// </summary>
        public virtual void Start()
        {
        }

        /// <summary>
        /// Answers a request of this part, or returns null. For a SUB request the reply's result is the value
        /// pushed to the new subscriber at once (null: nothing is pushed).
        /// </summary>
        public abstract Reply Handle(Request request);
    }
}
