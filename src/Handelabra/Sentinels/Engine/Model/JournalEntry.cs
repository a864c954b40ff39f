using System.Collections.Generic;

namespace Handelabra.Sentinels.Engine.Model
{
    /// <summary>
    /// One event in the Journal. It takes its round, turn phase and turn index from the journal's
    /// game when it is made; each kind keeps the values the Journal reads.
    /// </summary>
    public abstract class JournalEntry(Journal journal, Card cardSource)
    {
        public int Round { get; } = journal.Game.Round;
        public TurnPhase TurnPhase { get; } = journal.Game.ActiveTurnPhase;
        public int? TurnIndex { get; } = journal.Game.TurnIndex;
        public Card CardSource { get; } = cardSource;
    }

    public class ActivateAbilityJournalEntry(Journal journal, Card cardWithAbility, string abilityKey, int abilityIndex, TurnTaker activatingTurnTaker, Card cardSource) : JournalEntry(journal, cardSource);

    public class BulkMoveCardsJournalEntry(Journal journal, Card cardSource) : JournalEntry(journal, cardSource);

    public class CardEntersPlayJournalEntry(Journal journal, Card cardSource, Card card) : JournalEntry(journal, cardSource);

    /// <summary>
    /// A value stored for a card under a key; its CardSource is that card.
    /// </summary>
    public class CardPropertiesJournalEntry(Journal journal, Card card, string key, bool? boolValue, Card otherCard = null, TurnTaker turnTaker = null, IEnumerable<string> stringList = null, int? intValue = null) : JournalEntry(journal, card)
    {
        public Card Card { get; } = card;
        public string Key { get; } = key;
        public bool? BoolValue { get; } = boolValue;
        public int? IntValue { get; } = intValue;
        public Card OtherCard { get; } = otherCard;
        public TurnTaker TurnTaker { get; } = turnTaker;
        public IEnumerable<string> StringList { get; } = stringList;
    }

    public class ChangeMaximumHPJournalEntry(Journal journal, Card targetCard, int amount, bool alsoSetHP) : JournalEntry(journal, null);

    public class DealDamageJournalEntry(Journal journal, Card sourceCard, Card targetCard, int amount, DamageType damageType, Card cardThatCausedDamageToOccur, int numberOfTimesRedirected, TurnTaker sourceTurnTaker) : JournalEntry(journal, cardThatCausedDamageToOccur)
    {
        public Card SourceCard { get; } = sourceCard;
        public Card TargetCard { get; } = targetCard;
    }

    public class DecisionAnswerJournalEntry(Journal journal, string decisionIdentifier, HeroTurnTaker decisionMaker, int? answerIndex, bool skipped, bool autoDecided, TurnTaker selectedTurnTaker, Card selectedCard, Card cardSource) : JournalEntry(journal, cardSource);

    public class DestroyCardJournalEntry(Journal journal, Card cardSource, Card card, Location originalLocation, Location postDestroyLocation, bool wasTargetWhenDestroyed, DealDamageJournalEntry dealDamageEntry, Card responsibleCard) : JournalEntry(journal, cardSource);

    public class DrawCardJournalEntry(Journal journal, HeroTurnTaker hero, Card card, bool shuffledTrashIntoDeck, Card cardSource) : JournalEntry(journal, cardSource);

    public class FlipCardJournalEntry(Journal journal, Card card, Card cardSource) : JournalEntry(journal, cardSource)
    {
        public Card Card { get; } = card;
    }

    public class GainHPJournalEntry(Journal journal, Card sourceCard, Card targetCard, int amount, int hpAfterGain) : JournalEntry(journal, null);

    public class GameStateJournalEntry(Journal journal) : JournalEntry(journal, null);

    public class ImmuneToDamageJournalEntry(Journal journal, Card fromTarget, Card toTarget, int amountPrevented, Card cardSource) : JournalEntry(journal, cardSource);

    public class IncreaseDamageJournalEntry(Journal journal, Card sourceCard, Card targetCard, int amountOfDamageIncreased, Card cardSource) : JournalEntry(journal, cardSource);

    public class MoveCardJournalEntry(Journal journal, Card cardSource, Card card, Location fromLocation, Location toLocation, bool toBottom, TurnTaker responsibleTurnTaker, bool isDiscard, int? cardSourcePlayIndex, bool shuffledTrashIntoDeck) : JournalEntry(journal, cardSource)
    {
        public Card Card { get; } = card;
        public Location FromLocation { get; } = fromLocation;
        public Location ToLocation { get; } = toLocation;
        public bool IsDiscard { get; } = isDiscard;
    }

    public class PhaseChangeJournalEntry(Journal journal, TurnPhase fromPhase, TurnPhase toPhase, int turnPhaseIndex) : JournalEntry(journal, null);

    public class PlayCardJournalEntry(Journal journal, Card card, TurnTaker responsibleTurnTaker, bool isInitialCard, bool isPutIntoPlay, Card cardSource) : JournalEntry(journal, cardSource)
    {
        public Card CardPlayed { get; } = card;
    }

    public class RedirectDamageJournalEntry(Journal journal, Card fromTarget, Card toTarget, int amountRedirected, Card cardSource) : JournalEntry(journal, cardSource);

    public class ReduceDamageJournalEntry(Journal journal, Card sourceCard, Card targetCard, int amountOfDamageReduced, Card cardSource) : JournalEntry(journal, cardSource);

    public class SetHPJournalEntry(Journal journal, Card targetCard, int amount, Card cardSource) : JournalEntry(journal, cardSource);

    public class SwitchCardJournalEntry(Journal journal, Card cardSource, Card cardA, Card cardB) : JournalEntry(journal, cardSource);

    public abstract class TargetJournalEntry(Journal journal, Card cardSource) : JournalEntry(journal, cardSource);

    public class TargetEntersPlayJournalEntry(Journal journal, Card cardSource, Card target) : TargetJournalEntry(journal, cardSource);

    public class TargetLeavesPlayJournalEntry(Journal journal, Card cardSource, Card target) : TargetJournalEntry(journal, cardSource);

    public class UseIncapacitatedAbilityJournalEntry(Journal journal, Card cardWithAbility, int abilityIndex) : JournalEntry(journal, null);

    public class UsePowerJournalEntry(Journal journal, Card cardWithPower, int powerIndex, int numberOfUses, Card cardSource, HeroTurnTaker powerUser, bool isContributionFromCardSource, int? cardWithPowerPlayIndex, int? cardSourcePlayIndex, Card cardThatAllowedPowerToBeUsed) : JournalEntry(journal, cardSource);
}
