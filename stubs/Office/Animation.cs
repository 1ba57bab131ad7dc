// Plain stand-in for PowerPoint's interop (host program), decks held in memory: a slide's
// animation timeline, its sequences and their effects.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class TimeLine
    {
        internal TimeLine()
        {
            MainSequence = new Sequence();
            InteractiveSequences = new Sequences();
        }

        public Sequence MainSequence { get; private set; }

        /// <summary>
        /// Sequences started by clicking a shape; this stand-in makes none.
        /// </summary>
        public Sequences InteractiveSequences { get; private set; }

        internal void RemoveEffectsOf(ICollection<Shape> shapes)
        {
            MainSequence.RemoveEffectsOf(shapes);
            foreach (Sequence sequence in InteractiveSequences)
            {
                sequence.RemoveEffectsOf(shapes);
            }
        }
    }

    public class Sequences : IEnumerable
    {
        private readonly List<Sequence> _sequences = new List<Sequence>();

        internal Sequences()
        {
        }

        public IEnumerator GetEnumerator()
        {
            return _sequences.ToArray().GetEnumerator();
        }
    }

    public class Sequence : IEnumerable
    {
        private readonly List<Effect> _effects = new List<Effect>();

        internal Sequence()
        {
        }

        /// <summary>
        /// A build is what one click plays: an effect triggered on click, or the first effect,
        /// with the effects after it that run with or after the previous one.
        /// </summary>
        internal int BuildCount
        {
            get { return _effects.Where((effect, i) => i == 0 || effect.Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerOnPageClick).Count(); }
        }

        /// <summary>
        /// Index -1 appends the effect; otherwise it goes to that 1-based position.
        /// </summary>
        public Effect AddEffect(Shape Shape, MsoAnimEffect effectId, MsoAnimateByLevel Level = MsoAnimateByLevel.msoAnimateLevelNone, MsoAnimTriggerType trigger = MsoAnimTriggerType.msoAnimTriggerOnPageClick, int Index = -1)
        {
            var effect = new Effect(Shape, trigger);
            if (Index == -1)
            {
                _effects.Add(effect);
            }
            else
            {
                _effects.Insert(Index - 1, effect);
            }

            return effect;
        }

        public IEnumerator GetEnumerator()
        {
            return _effects.ToArray().GetEnumerator();
        }

        internal void RemoveEffectsOf(ICollection<Shape> shapes)
        {
            _effects.RemoveAll(effect => shapes.Contains(effect.Shape));
        }
    }

    public class Effect
    {
        internal Effect(Shape shape, MsoAnimTriggerType trigger)
        {
            Shape = shape;
            Exit = MsoTriState.msoFalse;
            EffectParameters = new EffectParameters();
            Timing = new Timing(trigger);
        }

        public Shape Shape { get; private set; }

        /// <summary>
        /// True for an exit effect, false for an entrance.
        /// </summary>
        public MsoTriState Exit { get; set; }

        public EffectParameters EffectParameters { get; private set; }

        public Timing Timing { get; private set; }
    }

    public class EffectParameters
    {
        internal EffectParameters()
        {
        }

        public MsoAnimDirection Direction { get; set; }
    }

    public class Timing
    {
        internal Timing(MsoAnimTriggerType trigger)
        {
            TriggerType = trigger;
            Duration = 0.5f;
        }

        /// <summary>
        /// Seconds.
        /// </summary>
        public float Duration { get; set; }

        /// <summary>
        /// Seconds.
        /// </summary>
        public float TriggerDelayTime { get; set; }

        public MsoAnimTriggerType TriggerType { get; set; }
    }
}
