/*
 * Records of game events for the Journal: an abstract base that, when an entry is constructed,
 * copies the round, active turn phase and turn index from journal.Game and keeps the card
 * responsible, and one subclass per kind of event that chains to it. The copy happens in the
 * constructor, so an entry shows the game as it stood when the entry was made, and callers must
 * build it at the point in play they mean to record. Some kinds also expose the cards or locations
 * involved as read-only properties, and the two target kinds share TargetJournalEntry.
 */
using System.Collections.Generic;

namespace Handelabra.Sentinels.Engine.Model
{
    /// <summary>
    /// One event in the Journal. It takes its round, turn phase and turn index from the journal's
    /// game when it is made; each kind keeps the values the Journal reads.
    /// </summary>
    public abstract class JournalEntry
    {
        /// <summary>
        /// Dereferences journal.Game, so a null journal, or a journal whose Game is null, throws
        /// NullReferenceException here.
        /// </summary>
        protected JournalEntry(Journal journal, Card cardSource)
        {
            // These values are read once, not tracked: an entry made just after the active phase
            // changes carries the new phase, even for an event that belongs to the old one.
            Round = journal.Game.Round;
            TurnPhase = journal.Game.ActiveTurnPhase;
            TurnIndex = journal.Game.TurnIndex;
            // May be null; several kinds always pass null here.
            CardSource = cardSource;
        }

        /// <summary>
        /// Every property in these entries has a private setter and is set only in a constructor,
        /// so a recorded entry never changes.
        /// </summary>
        public int Round { get; private set; }
        public TurnPhase TurnPhase { get; private set; }
        /// <summary>
        /// Copied as given, so null whenever the game reports no turn index.
        /// </summary>
        public int? TurnIndex { get; private set; }
        public Card CardSource { get; private set; }
    }

    public class ActivateAbilityJournalEntry : JournalEntry
    {
        public ActivateAbilityJournalEntry(Journal journal, Card cardWithAbility, string abilityKey, int abilityIndex, TurnTaker activatingTurnTaker, Card cardSource) : base(journal, cardSource)
        {
        }
    }

    public class BulkMoveCardsJournalEntry : JournalEntry
    {
        public BulkMoveCardsJournalEntry(Journal journal, Card cardSource) : base(journal, cardSource)
        {
        }
    }

    public class CardEntersPlayJournalEntry : JournalEntry
    {
        public CardEntersPlayJournalEntry(Journal journal, Card cardSource, Card card) : base(journal, cardSource)
        {
        }
    }

    /// <summary>
    /// A value stored for a card under a key; its CardSource is that card.
    /// </summary>
    public class CardPropertiesJournalEntry : JournalEntry
    {
        /// <summary>
        /// Passes card as the base's cardSource, so Card and CardSource are the same object. Only
        /// key and boolValue have to be supplied, and boolValue itself may be null; the other
        /// values default to null.
        /// </summary>
        public CardPropertiesJournalEntry(Journal journal, Card card, string key, bool? boolValue, Card otherCard = null, TurnTaker turnTaker = null, IEnumerable<string> stringList = null, int? intValue = null) : base(journal, card)
        {
            Card = card;
            Key = key;
            BoolValue = boolValue;
            IntValue = intValue;
            OtherCard = otherCard;
            TurnTaker = turnTaker;
            StringList = stringList;
        }

        public Card Card { get; private set; }
        public string Key { get; private set; }
        public bool? BoolValue { get; private set; }
        public int? IntValue { get; private set; }
        public Card OtherCard { get; private set; }
        public TurnTaker TurnTaker { get; private set; }
        /// <summary>
        /// Kept by reference, not copied: later changes to a list passed in show through here, and
        /// a deferred LINQ query runs again on each enumeration.
        /// </summary>
        public IEnumerable<string> StringList { get; private set; }
    }

    public class ChangeMaximumHPJournalEntry : JournalEntry
    {
        /// <summary>
        /// CardSource is null for every maximum-HP change.
        /// </summary>
        public ChangeMaximumHPJournalEntry(Journal journal, Card targetCard, int amount, bool alsoSetHP) : base(journal, null)
        {
        }
    }

    public class DealDamageJournalEntry : JournalEntry
    {
        /// <summary>
        /// CardSource is cardThatCausedDamageToOccur, the card whose effect made the damage happen,
        /// while SourceCard is the card dealing it. DealDamageAction.Perform passes the card behind
        /// its own CardSource here, or null when the action has none.
        /// </summary>
        public DealDamageJournalEntry(Journal journal, Card sourceCard, Card targetCard, int amount, DamageType damageType, Card cardThatCausedDamageToOccur, int numberOfTimesRedirected, TurnTaker sourceTurnTaker) : base(journal, cardThatCausedDamageToOccur)
        {
            SourceCard = sourceCard;
            // The card that actually took the damage: RedirectDamage in CardController changes
            // action.Target before Perform runs, and Perform records the changed target.
            TargetCard = targetCard;
        }

        public Card SourceCard { get; private set; }
        public Card TargetCard { get; private set; }
    }

    public class DecisionAnswerJournalEntry : JournalEntry
    {
        public DecisionAnswerJournalEntry(Journal journal, string decisionIdentifier, HeroTurnTaker decisionMaker, int? answerIndex, bool skipped, bool autoDecided, TurnTaker selectedTurnTaker, Card selectedCard, Card cardSource) : base(journal, cardSource)
        {
        }
    }

    public class DestroyCardJournalEntry : JournalEntry
    {
        public DestroyCardJournalEntry(Journal journal, Card cardSource, Card card, Location originalLocation, Location postDestroyLocation, bool wasTargetWhenDestroyed, DealDamageJournalEntry dealDamageEntry, Card responsibleCard) : base(journal, cardSource)
        {
        }
    }

    public class DrawCardJournalEntry : JournalEntry
    {
        public DrawCardJournalEntry(Journal journal, HeroTurnTaker hero, Card card, bool shuffledTrashIntoDeck, Card cardSource) : base(journal, cardSource)
        {
        }
    }

    public class FlipCardJournalEntry : JournalEntry
    {
        /// <summary>
        /// Takes card before cardSource, the reverse of MoveCardJournalEntry; both are Card, so
        /// swapped arguments still compile.
        /// </summary>
        public FlipCardJournalEntry(Journal journal, Card card, Card cardSource) : base(journal, cardSource)
        {
            Card = card;
        }

        public Card Card { get; private set; }
    }

    public class GainHPJournalEntry : JournalEntry
    {
        /// <summary>
        /// CardSource is null. GainHPAction.Perform passes the HP actually gained after the cap: a
        /// target at 8 of 10 HP gaining 5 is recorded with amount 2 and hpAfterGain 10.
        /// </summary>
        public GainHPJournalEntry(Journal journal, Card sourceCard, Card targetCard, int amount, int hpAfterGain) : base(journal, null)
        {
        }
    }

    public class GameStateJournalEntry : JournalEntry
    {
        /// <summary>
        /// Carries nothing but the base's round, phase and turn index, with a null CardSource.
        /// </summary>
        public GameStateJournalEntry(Journal journal) : base(journal, null)
        {
        }
    }

    public class ImmuneToDamageJournalEntry : JournalEntry
    {
        public ImmuneToDamageJournalEntry(Journal journal, Card fromTarget, Card toTarget, int amountPrevented, Card cardSource) : base(journal, cardSource)
        {
        }
    }

    public class IncreaseDamageJournalEntry : JournalEntry
    {
        public IncreaseDamageJournalEntry(Journal journal, Card sourceCard, Card targetCard, int amountOfDamageIncreased, Card cardSource) : base(journal, cardSource)
        {
        }
    }

    public class MoveCardJournalEntry : JournalEntry
    {
        public MoveCardJournalEntry(Journal journal, Card cardSource, Card card, Location fromLocation, Location toLocation, bool toBottom, TurnTaker responsibleTurnTaker, bool isDiscard, int? cardSourcePlayIndex, bool shuffledTrashIntoDeck) : base(journal, cardSource)
        {
            Card = card;
            FromLocation = fromLocation;
            ToLocation = toLocation;
            IsDiscard = isDiscard;
        }

        public Card Card { get; private set; }
        public Location FromLocation { get; private set; }
        public Location ToLocation { get; private set; }
        public bool IsDiscard { get; private set; }
    }

    public class PhaseChangeJournalEntry : JournalEntry
    {
        /// <summary>
        /// CardSource is null, and since the base copies ActiveTurnPhase at construction, TurnPhase
        /// equals fromPhase or toPhase depending on whether the entry is built before or after the
        /// phase changes.
        /// </summary>
        public PhaseChangeJournalEntry(Journal journal, TurnPhase fromPhase, TurnPhase toPhase, int turnPhaseIndex) : base(journal, null)
        {
        }
    }

    public class PlayCardJournalEntry : JournalEntry
    {
        public PlayCardJournalEntry(Journal journal, Card card, TurnTaker responsibleTurnTaker, bool isInitialCard, bool isPutIntoPlay, Card cardSource) : base(journal, cardSource)
        {
            // CardPlayed is the card played; the base's CardSource is the card whose effect caused
            // the play.
            CardPlayed = card;
        }

        public Card CardPlayed { get; private set; }
    }

    public class RedirectDamageJournalEntry : JournalEntry
    {
        public RedirectDamageJournalEntry(Journal journal, Card fromTarget, Card toTarget, int amountRedirected, Card cardSource) : base(journal, cardSource)
        {
        }
    }

    public class ReduceDamageJournalEntry : JournalEntry
    {
        public ReduceDamageJournalEntry(Journal journal, Card sourceCard, Card targetCard, int amountOfDamageReduced, Card cardSource) : base(journal, cardSource)
        {
        }
    }

    public class SetHPJournalEntry : JournalEntry
    {
        public SetHPJournalEntry(Journal journal, Card targetCard, int amount, Card cardSource) : base(journal, cardSource)
        {
        }
    }

    public class SwitchCardJournalEntry : JournalEntry
    {
        public SwitchCardJournalEntry(Journal journal, Card cardSource, Card cardA, Card cardB) : base(journal, cardSource)
        {
        }
    }

    /// <summary>
    /// Adds nothing to JournalEntry; it lets OfType&lt;TargetJournalEntry&gt;() collect entering
    /// and leaving entries together.
    /// </summary>
    public abstract class TargetJournalEntry : JournalEntry
    {
        protected TargetJournalEntry(Journal journal, Card cardSource) : base(journal, cardSource)
        {
        }
    }

    public class TargetEntersPlayJournalEntry : TargetJournalEntry
    {
        /// <summary>
        /// CardEntersPlayAction records this only for a card that is a target, right after the
        /// CardEntersPlayJournalEntry for the same card.
        /// </summary>
        public TargetEntersPlayJournalEntry(Journal journal, Card cardSource, Card target) : base(journal, cardSource)
        {
        }
    }

    public class TargetLeavesPlayJournalEntry : TargetJournalEntry
    {
        /// <summary>
        /// TargetLeavesPlayAction.Perform records this with the card behind its CardSource as
        /// cardSource.
        /// </summary>
        public TargetLeavesPlayJournalEntry(Journal journal, Card cardSource, Card target) : base(journal, cardSource)
        {
        }
    }

    public class UseIncapacitatedAbilityJournalEntry : JournalEntry
    {
        /// <summary>
        /// CardSource is null for incapacitated abilities.
        /// </summary>
        public UseIncapacitatedAbilityJournalEntry(Journal journal, Card cardWithAbility, int abilityIndex) : base(journal, null)
        {
        }
    }

    public class UsePowerJournalEntry : JournalEntry
    {
        public UsePowerJournalEntry(Journal journal, Card cardWithPower, int powerIndex, int numberOfUses, Card cardSource, HeroTurnTaker powerUser, bool isContributionFromCardSource, int? cardWithPowerPlayIndex, int? cardSourcePlayIndex, Card cardThatAllowedPowerToBeUsed) : base(journal, cardSource)
        {
        }
    }
}
