/*
 * Keeps an ordered log of game events (damage and its modifiers, healing, card moves, plays,
 * flips, destructions, powers, decisions, phase changes and per-card key/value properties) and
 * answers questions about that log. Typical questions are what happened this turn, this round,
 * since a turn taker's last turn, or since a card was played. Each Record method builds a typed
 * JournalEntry, passing this journal in, and hands it to RecordEntry, which appends it only while
 * Recording is true. As a result, list order is event order and the last match of any query is the
 * most recent event. Queries first filter the list by entry type with is/Cast, then apply
 * predicates; several time-window predicates read Game state such as Round, TurnIndex and the
 * active turn phase at the moment each entry is tested. The results are deferred LINQ sequences
 * over the live list, so they see entries recorded after the query was built and use the game
 * state at the time they are enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Handelabra.Sentinels.Engine.Model
{
    /// <summary>
    /// Marked serializable, so the entry list field goes with the journal whenever the journal is
    /// serialized.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class Journal
    {
        /// <summary>
        /// Insertion-ordered store of recorded entries. SinceCardWasPlayed and SinceCardWasMoved
        /// compare positions in this list, so the order in which entries are appended is what
        /// defines "after". Entries are added only by RecordEntry and removed only by
        /// RemoveCardProperties.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private List<JournalEntry> _entries = new List<JournalEntry>();

        /// <summary>
        /// Recording starts false, so every Record call is a no-op until a caller sets it to true,
        /// and AllJournalEntries logs a warning while it stays off.
        /// </summary>
        public Journal(Game game)
        {
            Game = game;
            Recording = false;
        }

        /// <summary>
        /// Returns the live list itself rather than a copy, so enumerating it later reflects any
        /// additions and removals made in the meantime.
        /// </summary>
        public IEnumerable<JournalEntry> Entries { get { return _entries; } }

        [Obfuscation(Exclude = true)]
        public Game Game { get; private set; }

        [Obfuscation(Exclude = true)]
        public bool Recording { get; set; }

        /// <summary>
        /// Returns every entry that is a T, including subclasses of T, in recorded order. The
        /// Recording check runs when this method is called, not when the result is enumerated, so
        /// at most one warning is logged per call.
        /// </summary>
        public IEnumerable<T> AllJournalEntries<T>(bool suppressWarnings = false) where T : JournalEntry
        {
            if (!Recording && !suppressWarnings)
            {
                Log.Warning("The Journal is not recording, and may not return all results.");
            }

            return Entries.Where(e => e is T).Cast<T>();
        }

        public IEnumerable<DealDamageJournalEntry> DealDamageEntriesFromTargetToTargetSinceLastTurn(Card sourceCard, Card targetCard, TurnTaker turnTaker)
        {
            // Uses TargetEqualityComparer so that cards it considers the same target still match.
            // Entries without both a source card and a target card are skipped, such as damage
            // recorded with only a source turn taker.
            return QueryJournalEntries<DealDamageJournalEntry>(e => e.SourceCard != null && e.TargetCard != null && TargetEqualityComparer.AreCardsTheSameTarget(e.SourceCard, sourceCard) && TargetEqualityComparer.AreCardsTheSameTarget(e.TargetCard, targetCard))
                .Where(SinceLastTurn<DealDamageJournalEntry>(turnTaker));
        }

        public IEnumerable<DealDamageJournalEntry> DealDamageEntriesFromCardToCardThisTurn(Card sourceCard, Card targetCard)
        {
            // Unlike the method above, compares source and target with == and restricts the
            // results to the current turn through ThisTurn.
            return QueryJournalEntries<DealDamageJournalEntry>(e =>
                e.SourceCard != null && e.TargetCard != null && e.SourceCard == sourceCard && e.TargetCard == targetCard)
                .Where(ThisTurn<DealDamageJournalEntry>());
        }

        public IEnumerable<DealDamageJournalEntry> DealDamageEntriesThisRound()
        {
            // Game.Round is read when the sequence is enumerated, so a sequence held across a
            // round boundary yields the new round's entries.
            return AllJournalEntries<DealDamageJournalEntry>().Where(e => e.Round == Game.Round);
        }

        public IEnumerable<DealDamageJournalEntry> DealDamageEntriesThisRoundSinceCardWasPlayed(Card card)
        {
            // Returns this round's damage entries that were stored after the card's most recent
            // play entry. If the card has no such entry, SinceCardWasPlayed returns a filter that
            // rejects everything, so the result is empty.
            return DealDamageEntriesThisRound().Where(SinceCardWasPlayed<DealDamageJournalEntry>(card));
        }

        public IEnumerable<DealDamageJournalEntry> DealDamageEntriesThisTurnSinceCardWasPlayed(Card card)
        {
            return DealDamageEntriesThisTurn().Where(SinceCardWasPlayed<DealDamageJournalEntry>(card));
        }

        public IEnumerable<DealDamageJournalEntry> DealDamageEntriesThisTurn()
        {
            return AllJournalEntries<DealDamageJournalEntry>().Where(ThisTurn<DealDamageJournalEntry>());
        }

        public IEnumerable<GainHPJournalEntry> GainHPEntriesThisTurn()
        {
            return AllJournalEntries<GainHPJournalEntry>().Where(ThisTurn<GainHPJournalEntry>());
        }

        public IEnumerable<DealDamageJournalEntry> DealDamageEntries() 
        {
            return AllJournalEntries<DealDamageJournalEntry>();
        }

        public IEnumerable<DealDamageJournalEntry> DealDamageEntriesToTargetSinceLastTurn(Card targetCard, TurnTaker turnTaker) 
        {
            // Keeps entries that hit targetCard and pass SinceLastTurn(turnTaker); that method
            // describes which rounds and seats count.
            return QueryJournalEntries<DealDamageJournalEntry>(e => e.TargetCard.Equals(targetCard)).Where(SinceLastTurn<DealDamageJournalEntry>(turnTaker));
        }
        /// <summary>
        /// Returns the entry's position in the recorded list, or null when it was never stored, for
        /// example an entry built while Recording was false. Membership and position both use the
        /// list's default equality.
        /// </summary>
        public int? GetEntryIndex(JournalEntry entry)
        {
            if (_entries.Contains(entry))
                return _entries.IndexOf(entry);

            return null;
        }

        public DealDamageJournalEntry MostRecentDealDamageEntry(Func<DealDamageJournalEntry, bool> criteria)
        {
            // Because the list is in recorded order, the last match is the latest one; returns
            // null when nothing matches.
            return QueryJournalEntries<DealDamageJournalEntry>(criteria).LastOrDefault();
        }

        public DestroyCardJournalEntry MostRecentDestroyCardEntry(Func<DestroyCardJournalEntry, bool> criteria)
        {
            return QueryJournalEntries<DestroyCardJournalEntry>(criteria).LastOrDefault();
        }

        public FlipCardJournalEntry MostRecentFlipCardEntry(Func<FlipCardJournalEntry, bool> criteria)
        {
            return QueryJournalEntries<FlipCardJournalEntry>(criteria).LastOrDefault();
        }

        public IEnumerable<FlipCardJournalEntry> FlipCardEntries()
        {
            return QueryJournalEntries<FlipCardJournalEntry>(e => true);
        }

        public bool DoesMostRecentDealDamageEntryMatchCriteria(Func<DealDamageJournalEntry, bool> criteria)
        {
            // Hands the latest damage entry straight to criteria. That entry is null when no
            // damage has been recorded, so criteria receives null in that case.
            return criteria(MostRecentDealDamageEntry(c => true));
        }

        public IEnumerable<MoveCardJournalEntry> MoveCardEntriesThisTurn()
        {
            return QueryJournalEntries<MoveCardJournalEntry>(e => true).Where(ThisTurn<MoveCardJournalEntry>());
        }

        public IEnumerable<MoveCardJournalEntry> MoveCardEntries()
        {
            return QueryJournalEntries<MoveCardJournalEntry>(e => true);
        }

        public IEnumerable<MoveCardJournalEntry> DiscardCardEntries()
        {
            // A discard is a move entry flagged IsDiscard when it was recorded; it is not inferred
            // from the destination location.
            return MoveCardEntries().Where(e => e.IsDiscard);
        }

        public IEnumerable<BulkMoveCardsJournalEntry> BulkMoveCardsEntriesThisTurn()
        {
            return QueryJournalEntries<BulkMoveCardsJournalEntry>(e => true).Where(ThisTurn<BulkMoveCardsJournalEntry>());
        }

        public IEnumerable<SwitchCardJournalEntry> SwitchCardEntriesThisTurn()
        {
            return SwitchCardEntries().Where(ThisTurn<SwitchCardJournalEntry>());
        }

        public IEnumerable<SwitchCardJournalEntry> SwitchCardEntries()
        {
            return QueryJournalEntries<SwitchCardJournalEntry>(e => true);
        }

        public IEnumerable<DestroyCardJournalEntry> DestroyCardEntriesThisTurn()
        {
            return DestroyCardEntries().Where(ThisTurn<DestroyCardJournalEntry>());
        }

        public IEnumerable<DestroyCardJournalEntry> DestroyCardEntriesThisRound()
        {
            return DestroyCardEntries().Where(e => e.Round == this.Game.Round);
        }

        public IEnumerable<DestroyCardJournalEntry> DestroyCardEntries()
        {
            return QueryJournalEntries<DestroyCardJournalEntry>(e => true);
        }

        public IEnumerable<DrawCardJournalEntry> DrawCardEntries()
        {
            return QueryJournalEntries<DrawCardJournalEntry>(e => true);
        }

        public IEnumerable<MoveCardJournalEntry> DiscardCardEntriesThisTurn()
        {
            return DiscardCardEntries().Where(ThisTurn<MoveCardJournalEntry>());
        }

        public int NumberOfMinionCardsPlayedThisTurn()
        {
            // Counts this turn's play entries whose played card is a minion; for example, two
            // minions and one other card played this turn gives 2.
            return PlayCardEntriesThisTurn().Count(p => p.CardPlayed.IsMinion);
        }

        public IEnumerable<PlayCardJournalEntry> PlayCardEntries()
        {
            return AllJournalEntries<PlayCardJournalEntry>();
        }

        public IEnumerable<UsePowerJournalEntry> UsePowerEntries()
        {
            return AllJournalEntries<UsePowerJournalEntry>();
        }

        public IEnumerable<PlayCardJournalEntry> PlayCardEntriesThisTurn() 
        {
            return AllJournalEntries<PlayCardJournalEntry>().Where(ThisTurn<PlayCardJournalEntry>());
        }

        public IEnumerable<PhaseChangeJournalEntry> PhaseChangeEntries()
        {
            return AllJournalEntries<PhaseChangeJournalEntry>();
        }

        public IEnumerable<PhaseChangeJournalEntry> PhaseChangeEntriesThisTurn()
        {
            return AllJournalEntries<PhaseChangeJournalEntry>().Where(ThisTurn<PhaseChangeJournalEntry>());
        }

        /// <summary>
        /// Applies the same type filter as AllJournalEntries plus the caller's criteria, but never
        /// warns when Recording is off. The criteria is run lazily on each enumeration.
        /// </summary>
        public IEnumerable<T> QueryJournalEntries<T>(Func<T, bool> criteria) where T : JournalEntry
        {
            return Entries.Where(e => e is T).Cast<T>().Where(criteria);
        }

        public void RecordChangeMaximumHP(Card targetCard, int amount, bool alsoSetHP)
        {
            var entry = new ChangeMaximumHPJournalEntry(this, targetCard, amount, alsoSetHP);
            RecordEntry(entry);
        }

        public void RecordDecisionAnswer(string decisionIdentifier, HeroTurnTaker decisionMaker,
            int? answerIndex, bool skipped, bool autoDecided, TurnTaker selectedTurnTaker, Card selectedCard,
            Card cardSource)
        {
            var entry = new DecisionAnswerJournalEntry(this, decisionIdentifier, decisionMaker, answerIndex, skipped,
                autoDecided, selectedTurnTaker, selectedCard, cardSource);
            RecordEntry(entry);
        }

        /// <summary>
        /// Records damage from a card and returns the new entry, so a caller can keep it, for
        /// example to pass as dealDamageEntry to RecordDestroyCard. The entry is returned even when
        /// Recording is off; in that case it is not in the list and GetEntryIndex gives null for
        /// it.
        /// </summary>
        public DealDamageJournalEntry RecordDealDamage(Card sourceCard, Card targetCard, int amount, DamageType damageType,
            Card cardThatCausedDamageToOccur, int numberOfTimesRedirected)
        {
            var entry = new DealDamageJournalEntry(this, sourceCard, targetCard, amount, damageType,
                cardThatCausedDamageToOccur, numberOfTimesRedirected, null);
            RecordEntry(entry);

            return entry;
        }

        /// <summary>
        /// Records damage whose source is a turn taker: null is passed as the source card and the
        /// turn taker goes in the last constructor argument.
        /// </summary>
        public DealDamageJournalEntry RecordDealDamage(TurnTaker sourceTurnTaker, Card targetCard, int amount, DamageType damageType,
            Card cardThatCausedDamageToOccur, int numberOfTimesRedirected)
        {
            var entry = new DealDamageJournalEntry(this, null, targetCard, amount, damageType,
                cardThatCausedDamageToOccur, numberOfTimesRedirected, sourceTurnTaker);
            RecordEntry(entry);

            return entry;
        }

        /// <summary>
        /// Like the damage records, the increase, reduce, redirect and immunity records return
        /// their entry to the caller whether or not it was stored.
        /// </summary>
        public IncreaseDamageJournalEntry RecordIncreaseDamage(Card sourceCard, Card targetCard, int amountOfDamageIncreased, Card cardSource)
        {
            var entry = new IncreaseDamageJournalEntry(this, sourceCard, targetCard, amountOfDamageIncreased, cardSource);
            RecordEntry(entry);

            return entry;
        }

        public ReduceDamageJournalEntry RecordReduceDamage(Card sourceCard, Card targetCard, int amountOfDamageReduced, Card cardSource)
        {
            var entry = new ReduceDamageJournalEntry(this, sourceCard, targetCard, amountOfDamageReduced, cardSource);
            RecordEntry(entry);

            return entry;
        }

        public RedirectDamageJournalEntry RecordRedirectDamage(Card fromTarget, Card toTarget, int amountRedirected, Card cardSource)
        {
            var entry = new RedirectDamageJournalEntry(this, fromTarget, toTarget, amountRedirected, cardSource);
            RecordEntry(entry);

            return entry;
        }

        public ImmuneToDamageJournalEntry RecordImmuneToDamage(Card fromTarget, Card toTarget, int amountPrevented, Card cardSource)
        {
            var entry = new ImmuneToDamageJournalEntry(this, fromTarget, toTarget, amountPrevented, cardSource);
            RecordEntry(entry);

            return entry;
        }

        public void RecordDrawCard(HeroTurnTaker hero, Card card, bool shuffledTrashIntoDeck, Card cardSource)
        {
            var entry = new DrawCardJournalEntry(this, hero, card, shuffledTrashIntoDeck, cardSource);
            RecordEntry(entry);
        }

        public void RecordFlipCard(Card card, Card cardSource)
        {
            var entry = new FlipCardJournalEntry(this, card, cardSource);
            RecordEntry(entry);
        }

        public void RecordGainHP(Card sourceCard, Card targetCard, int amount, int hpAfterGain)
        {
            var entry = new GainHPJournalEntry(this, sourceCard, targetCard, amount, hpAfterGain);
            RecordEntry(entry);
        }

        public void RecordSetHP(Card targetCard, int amount, Card cardSource)
        {
            var entry = new SetHPJournalEntry(this, targetCard, amount, cardSource);
            RecordEntry(entry);
        }

        public void RecordGameState()
        {
            var entry = new GameStateJournalEntry(this);
            RecordEntry(entry);
        }

        /// <summary>
        /// isDiscard is stored as given and is what DiscardCardEntries filters on; the from and to
        /// locations feed CardLeavesPlayEntries.
        /// </summary>
        public void RecordMoveCard(Card cardSource, Card card, Location fromLocation, Location toLocation, 
            bool toBottom, TurnTaker responsibleTurnTaker, bool isDiscard, int? cardSourcePlayIndex, bool shuffledTrashIntoDeck)
        {
            var entry = new MoveCardJournalEntry(this, cardSource, card, fromLocation, toLocation, toBottom, 
                responsibleTurnTaker, isDiscard, cardSourcePlayIndex, shuffledTrashIntoDeck);
            RecordEntry(entry);
        }

        public void RecordSwitchCard(Card cardSource, Card cardA, Card cardB)
        {
            var entry = new SwitchCardJournalEntry(this, cardSource, cardA, cardB);
            RecordEntry(entry);
        }

        /// <summary>
        /// dealDamageEntry can carry an entry previously returned by RecordDealDamage, linking this
        /// destruction to that damage record.
        /// </summary>
        public void RecordDestroyCard(Card cardSource, Card card, Location originalLocation, Location postDestroyLocation, bool wasTargetWhenDestroyed, DealDamageJournalEntry dealDamageEntry, Card responsibleCard)
        {
            var entry = new DestroyCardJournalEntry(this, cardSource, card, originalLocation, postDestroyLocation, wasTargetWhenDestroyed, dealDamageEntry, responsibleCard);
            RecordEntry(entry);
        }

        public void RecordPlayCard(Card card, TurnTaker responsibleTurnTaker, bool isInitialCard, bool isPutIntoPlay, Card cardSource)
        {
            // Play entries are what SinceCardWasPlayed anchors on and what
            // NumberOfMinionCardsPlayedThisTurn counts.
            var entry = new PlayCardJournalEntry(this, card, responsibleTurnTaker, isInitialCard, isPutIntoPlay, cardSource);
            RecordEntry(entry);
        }

        public void RecordUseIncapacitatedAbility(Card cardWithAbility, int abilityIndex)
        {
            var entry = new UseIncapacitatedAbilityJournalEntry(this, cardWithAbility, abilityIndex);
            RecordEntry(entry);
        }

        public void RecordUsePower(Card cardWithPower, int powerIndex, int numberOfUses, Card cardSource, HeroTurnTaker powerUser, bool isContributionFromCardSource, int? cardWithPowerPlayIndex, int? cardSourcePlayIndex, Card cardThatAllowedPowerToBeUsed)
        {
            var entry = new UsePowerJournalEntry(this, cardWithPower, powerIndex, numberOfUses, cardSource, powerUser, isContributionFromCardSource, cardWithPowerPlayIndex, cardSourcePlayIndex, cardThatAllowedPowerToBeUsed);
            RecordEntry(entry);
        }

        public void RecordActivateAbility(Card cardWithAbility, string abilityKey, int abilityIndex, TurnTaker activatingTurnTaker, Card cardSource)
        {
            var entry = new ActivateAbilityJournalEntry(this, cardWithAbility, abilityKey, abilityIndex, activatingTurnTaker, cardSource);
            RecordEntry(entry);
        }


        /// <summary>
        /// Each RecordCardProperties overload fills only its own value slot and passes null for the
        /// others. Repeated calls with the same card and key append new entries rather than
        /// replacing old ones; the GetCardProperties readers then take the latest.
        /// </summary>
        public void RecordCardProperties(Card card, string key, bool? boolValue = null)
        {
            var entry = new CardPropertiesJournalEntry(this, card, key, boolValue);
            RecordEntry(entry);
        }

        public void RecordCardProperties(Card card, string key, int? intValue = null)
        {
            // The integer goes in the last constructor argument; the nulls before it keep the
            // other value slots empty.
            var entry = new CardPropertiesJournalEntry(this, card, key, null, null, null, null, intValue);
            RecordEntry(entry);
        }

        public void RecordCardProperties(Card card, string key, IEnumerable<string> list)
        {
            var entry = new CardPropertiesJournalEntry(this, card, key, null, null, null, list, null);
            RecordEntry(entry);
        }

        public void RecordCardProperties(Card card, string key, Card otherCard)
        {
            var entry = new CardPropertiesJournalEntry(this, card, key, null, otherCard);
            RecordEntry(entry);
        }

        public void RecordCardProperties(Card card, string key, TurnTaker tt)
        {
            var entry = new CardPropertiesJournalEntry(this, card, key, null, null, tt);
            RecordEntry(entry);
        }

        // Removes all CardPropertiesJournalEntries on a particular card with a particular key
        public void RemoveCardProperties(Card card, string key)
        {
            // Candidates are chosen by CardSource and then narrowed below by type and Key. Copying
            // them to a list first lets the loop remove from _entries without changing the
            // collection it is iterating.
            List<JournalEntry> entriesToRemove = _entries.Where(e => e.CardSource == card).ToList();
            foreach (JournalEntry entryToRemove in entriesToRemove)
            {
                if (entryToRemove is CardPropertiesJournalEntry && (entryToRemove as CardPropertiesJournalEntry).Key == key)
                {
                    _entries.Remove(entryToRemove);
                }
            }
        }

        public void RecordPhaseChange(TurnPhase fromPhase, TurnPhase toPhase, int turnPhaseIndex)
        {
            var entry = new PhaseChangeJournalEntry(this, fromPhase, toPhase, turnPhaseIndex);
            RecordEntry(entry);
        }

        public void RecordCardEntersPlay(Card cardSource, Card card)
        {
            var entry = new CardEntersPlayJournalEntry(this, cardSource, card);
            RecordEntry(entry);
        }

        public void RecordTargetEntersPlay(Card cardSource, Card target)
        {
            var entry = new TargetEntersPlayJournalEntry(this, cardSource, target);
            RecordEntry(entry);
        }

        public void RecordTargetLeavesPlay(Card cardSource, Card target)
        {
            var entry = new TargetLeavesPlayJournalEntry(this, cardSource, target);
            RecordEntry(entry);
        }

        public bool? GetCardPropertiesBoolean(Card card, string key)
        {
            // Matches on the entry's Card and Key; the readers below do the same.
            var cardPropertiesJournalEntries = AllJournalEntries<CardPropertiesJournalEntry>().Where(c => c.Card == card && c.Key == key);
            // The last match is the value in force: recording true and then false for the same
            // card and key returns false. The method returns null when the pair was never
            // recorded.
            CardPropertiesJournalEntry entry = cardPropertiesJournalEntries.LastOrDefault();
            return entry == null ? null : entry.BoolValue;
        }

        public int? GetCardPropertiesInteger(Card card, string key)
        {
            var cardPropertiesJournalEntries = AllJournalEntries<CardPropertiesJournalEntry>().Where(c => c.Card == card && c.Key == key);
            CardPropertiesJournalEntry entry = cardPropertiesJournalEntries.LastOrDefault();
            return entry == null ? null : entry.IntValue;
        }

        public Card GetCardPropertiesCard(Card card, string key)
        {
            var cardPropertiesJournalEntries = AllJournalEntries<CardPropertiesJournalEntry>().Where(c => c.Card == card && c.Key == key);
            CardPropertiesJournalEntry entry = cardPropertiesJournalEntries.LastOrDefault();
            return entry == null ? null : entry.OtherCard;
        }

        public TurnTaker GetCardPropertiesTurnTaker(Card card, string key)
        {
            var cardPropertiesJournalEntries = AllJournalEntries<CardPropertiesJournalEntry>().Where(c => c.Card == card && c.Key == key);
            CardPropertiesJournalEntry entry = cardPropertiesJournalEntries.LastOrDefault();
            return entry == null ? null : entry.TurnTaker;
        }

        public IEnumerable<string> GetCardPropertiesStringList(Card card, string key, bool supressWarnings = false)
        {
            // This is the only reader that forwards a warning switch to AllJournalEntries; the
            // other readers always warn while Recording is off.
            var cardPropertiesJournalEntries = AllJournalEntries<CardPropertiesJournalEntry>(supressWarnings).Where(c => c.Card == card && c.Key == key);
            CardPropertiesJournalEntry entry = cardPropertiesJournalEntries.LastOrDefault();
            return entry == null ? null : entry.StringList;
        }

        public IEnumerable<UsePowerJournalEntry> UsePowerEntriesThisTurn()
        {
            return AllJournalEntries<UsePowerJournalEntry>().Where(ThisTurn<UsePowerJournalEntry>());
        }

        public IEnumerable<DrawCardJournalEntry> DrawCardEntriesThisTurn()
        {
            return AllJournalEntries<DrawCardJournalEntry>().Where(ThisTurn<DrawCardJournalEntry>());
        }

        public IEnumerable<CardPropertiesJournalEntry> CardPropertiesEntriesThisTurn(Card card)
        {
            return AllJournalEntries<CardPropertiesJournalEntry>().Where(c => c.Card == card).Where(ThisTurn<CardPropertiesJournalEntry>());
        }

        public IEnumerable<CardPropertiesJournalEntry> CardPropertiesEntriesThisTurn(Func<CardPropertiesJournalEntry, bool> cardPropertiesCriteria)
        {
            return AllJournalEntries<CardPropertiesJournalEntry>().Where(cardPropertiesCriteria).Where(ThisTurn<CardPropertiesJournalEntry>());
        }

        public IEnumerable<CardPropertiesJournalEntry> CardPropertiesEntries(Func<CardPropertiesJournalEntry, bool> cardPropertiesCriteria)
        {
            return AllJournalEntries<CardPropertiesJournalEntry>().Where(cardPropertiesCriteria);
        }

        public IEnumerable<DecisionAnswerJournalEntry> DecisionAnswerEntries(Func<DecisionAnswerJournalEntry, bool> criteria)
        {
            return AllJournalEntries<DecisionAnswerJournalEntry>().Where(criteria);
        }

        public IEnumerable<CardPropertiesJournalEntry> CardPropertiesEntriesThisRound(Func<CardPropertiesJournalEntry, bool> cardPropertiesCriteria)
        {
            return AllJournalEntries<CardPropertiesJournalEntry>().Where(cardPropertiesCriteria).Where(e => e.Round == Game.Round);
        }

        public IEnumerable<IncreaseDamageJournalEntry> IncreaseDamageEntries(Func<IncreaseDamageJournalEntry, bool> criteria)
        {
            return AllJournalEntries<IncreaseDamageJournalEntry>().Where(criteria);
        }

        public IEnumerable<ReduceDamageJournalEntry> ReduceDamageEntries(Func<ReduceDamageJournalEntry, bool> criteria)
        {
            return AllJournalEntries<ReduceDamageJournalEntry>().Where(criteria);
        }

        public IEnumerable<RedirectDamageJournalEntry> RedirectDamageEntries(Func<RedirectDamageJournalEntry, bool> criteria)
        {
            return AllJournalEntries<RedirectDamageJournalEntry>().Where(criteria);
        }

        public IEnumerable<ImmuneToDamageJournalEntry> ImmuneToDamageEntries(Func<ImmuneToDamageJournalEntry, bool> criteria)
        {
            return AllJournalEntries<ImmuneToDamageJournalEntry>().Where(criteria);
        }

        public bool WasCardFlippedThisGame(Card card)
        {
            // Sees only flips that were recorded, so flips made while Recording was off are not
            // counted.
            return AllJournalEntries<FlipCardJournalEntry>().Any(e => e.Card == card);
        }

        public bool WasCardFlippedThisTurn(Card card)
        {
            return AllJournalEntries<FlipCardJournalEntry>().Where(e => e.Card == card).Any(ThisTurn<FlipCardJournalEntry>());
        }
        public IEnumerable<GainHPJournalEntry> GainHPEntries()
        {
            return AllJournalEntries<GainHPJournalEntry>();
        }

        public IEnumerable<SetHPJournalEntry> SetHPEntries()
        {
            return AllJournalEntries<SetHPJournalEntry>();
        }

        private void RecordEntry(JournalEntry entry)
        {
            // This is the only place where entries are appended; when Recording is false the entry
            // is dropped, so the Record methods need no checks of their own.
            if (Recording)
            {
                _entries.Add(entry);
            }
        }

        public IEnumerable<CardEntersPlayJournalEntry> CardEntersPlayEntriesThisTurn()
        {
            return CardEntersPlayEntries().Where(ThisTurn<CardEntersPlayJournalEntry>());
        }

        public IEnumerable<CardEntersPlayJournalEntry> CardEntersPlayEntriesThisRound()
        {
            return CardEntersPlayEntries().Where(e => e.Round == this.Game.Round);
        }

        public IEnumerable<CardEntersPlayJournalEntry> CardEntersPlayEntries()
        {
            // An always-true filter written as an anonymous method; it behaves like the lambda e
            // => true used elsewhere.
            return QueryJournalEntries(delegate (CardEntersPlayJournalEntry e)
            {
                return true;
            });
        }

        public IEnumerable<TargetJournalEntry> TargetEntersOrLeavesEntriesThisTurn()
        {
            return TargetEntersOrLeavesEntries().Where(ThisTurn<TargetJournalEntry>());
        }

        public IEnumerable<TargetJournalEntry> TargetEntersOrLeavesEntriesThisRound()
        {
            return TargetEntersOrLeavesEntries().Where(e => e.Round == this.Game.Round);
        }

        public IEnumerable<TargetJournalEntry> TargetEntersOrLeavesEntries()
        {
            // Querying by TargetJournalEntry picks up every subclass, so this check keeps only
            // enter and leave entries and drops any other TargetJournalEntry kinds.
            return QueryJournalEntries(delegate (TargetJournalEntry e)
            {
                return e is TargetEntersPlayJournalEntry || e is TargetLeavesPlayJournalEntry;
            });
        }

        public IEnumerable<TargetEntersPlayJournalEntry> TargetEntersPlayEntriesThisTurn()
        {
            return TargetEntersPlayEntries().Where(ThisTurn<TargetEntersPlayJournalEntry>());
        }

        public IEnumerable<TargetEntersPlayJournalEntry> TargetEntersPlayEntriesThisRound()
        {
            return TargetEntersPlayEntries().Where(e => e.Round == this.Game.Round);
        }

        public IEnumerable<TargetEntersPlayJournalEntry> TargetEntersPlayEntries()
        {
            return QueryJournalEntries(delegate (TargetEntersPlayJournalEntry e)
            {
                return true;
            });
        }

        public IEnumerable<TargetLeavesPlayJournalEntry> TargetLeavesPlayEntriesThisTurn()
        {
            return TargetLeavesPlayEntries().Where(ThisTurn<TargetLeavesPlayJournalEntry>());
        }

        public IEnumerable<TargetLeavesPlayJournalEntry> TargetLeavesPlayEntriesThisRound()
        {
            return TargetLeavesPlayEntries().Where(e => e.Round == this.Game.Round);
        }

        public IEnumerable<TargetLeavesPlayJournalEntry> TargetLeavesPlayEntries()
        {
            return QueryJournalEntries(delegate (TargetLeavesPlayJournalEntry e)
            {
                return true;
            });
        }

        public IEnumerable<MoveCardJournalEntry> CardLeavesPlayEntriesThisTurn()
        {
            return CardLeavesPlayEntries().Where(ThisTurn<MoveCardJournalEntry>());
        }

        public IEnumerable<MoveCardJournalEntry> CardLeavesPlayEntriesThisRound()
        {
            return CardLeavesPlayEntries().Where(e => e.Round == this.Game.Round);
        }

        public IEnumerable<MoveCardJournalEntry> CardLeavesPlayEntries()
        {
            return QueryJournalEntries(delegate (MoveCardJournalEntry e)
            {
                // A move counts as leaving play only if it starts in an in-play location and ends
                // outside play. Moves between two in-play locations, and moves that start out of
                // play, are excluded.
                return !e.ToLocation.IsInPlay && e.FromLocation.IsInPlay;
            });
        }

        public IEnumerable<ActivateAbilityJournalEntry> ActivateAbilityEntries()
        {
            return AllJournalEntries<ActivateAbilityJournalEntry>();
        }


        /// <summary>
        /// Builds a filter for entries made after turnTaker's last finished turn, judged by round
        /// number and seat order in Game.TurnTakers. Example: four seats 0 to 3, turnTaker at seat
        /// 1, round 5. While seat 3 is active, round 5 entries from seats 2 and 3 pass. While seat
        /// 0 or seat 1 is active, round 4 entries from seats 2 and 3 pass, and so do round 5
        /// entries from seats 0 and 1. Entries from older rounds never pass.
        /// </summary>
        public Func<T, bool> SinceLastTurn<T>(TurnTaker turnTaker) where T : JournalEntry
        {
            // IndexOf here gives a nullable seat index; when turnTaker is not found, the
            // always-false filter in the else branch is returned.
            var turnTakerIndex = Game.TurnTakers.IndexOf(turnTaker);

            if (turnTakerIndex != null)
            {
                return delegate (T e)
                {
                    // An entry without a turn phase, and a game without an active phase, are both
                    // treated as seat 0. Seats and rounds are read each time the filter runs, not
                    // when it is built.
                    var entryTurnTakerIndex = e.TurnPhase != null ? Game.TurnTakers.IndexOf(e.TurnPhase.TurnTaker) ?? 0 : 0;
                    var currentTurnTakerIndex = Game.ActiveTurnPhase != null ? Game.TurnTakers.IndexOf(Game.ActiveTurnPhase.TurnTaker) ?? 0 : 0;
                    var entryRound = e.Round;
                    var currentRound = Game.Round;

                    if (currentTurnTakerIndex > turnTakerIndex) // current turn index > turnTaker index indicates that it's later in the round (or the game)
                    {
                        if (entryRound == currentRound && entryTurnTakerIndex <= turnTakerIndex) // same round, before or including target turnTaker index = false
                            return false;

                        if (entryRound != currentRound) // not on current round = false
                            return false;
                    }
                    else if (entryRound == currentRound - 1 && entryTurnTakerIndex > turnTakerIndex)
                    {
                        // previous round, after the turn taker's index = fall through to true
                    }
                    else if (entryRound == currentRound) // current round, after the turn taker's index = false
                    {
                        if (entryTurnTakerIndex > turnTakerIndex)
                            return false;
                        return true;
                    }
                    else
                        return false;

                    return true;
                };
            }
            else
            {
                return delegate (T e) {
                    return false;
                };
            }
        }

        /// <summary>
        /// The card's latest play entry is fixed when the filter is built; each test then compares
        /// list positions, passing only entries stored after that play. If the card has no play
        /// entry, or the played card's Owner is null, a warning with card.Title is logged and the
        /// filter rejects everything, so card must not be null.
        /// </summary>
        public Func<T, bool> SinceCardWasPlayed<T>(Card card) where T : JournalEntry
        {
            PlayCardJournalEntry lastPlayEntry = QueryJournalEntries<PlayCardJournalEntry>(e => e.CardPlayed == card).LastOrDefault();
            if (lastPlayEntry != null && lastPlayEntry.CardPlayed.Owner != null)
            {
                return delegate (T e)
                {
                    var entryIndex = GetEntryIndex(e);
                    var cardPlayIndex = GetEntryIndex(lastPlayEntry);

                    // With nullable ints, > is false whenever either side is null. So an entry at
                    // index 12 passes against a play at index 9, while an entry that was never
                    // stored does not.
                    if (entryIndex > cardPlayIndex && entryIndex != null && cardPlayIndex != null)
                        return true;

                    return false;
                };
            }

            Log.Warning("No last play entry for " + card.Title + ".");
            return delegate (T e) {
                return false;
            };
        }

        /// <summary>
        /// Uses the same position test as SinceCardWasPlayed, but anchors on the latest move entry
        /// for card that also satisfies moveCriteria, which is chosen once when the filter is
        /// built.
        /// </summary>
        public Func<T, bool> SinceCardWasMoved<T>(Card card, Func<MoveCardJournalEntry, bool> moveCriteria) where T : JournalEntry
        {
            var moveCardJournals = QueryJournalEntries<MoveCardJournalEntry>(e => e.Card == card);

            MoveCardJournalEntry lastMoveEntry = moveCardJournals.Where(moveCriteria).LastOrDefault();
            if (lastMoveEntry != null && lastMoveEntry.Card.Owner != null)
            {
                return delegate (T e)
                {
                    var entryIndex = GetEntryIndex(e);
                    var cardMoveIndex = GetEntryIndex(lastMoveEntry);

                    if (entryIndex > cardMoveIndex && entryIndex != null && cardMoveIndex != null)
                        return true;

                    return false;
                };
            }

            Log.Warning("No last move card entry for " + card.Title + ".");
            return delegate (T e) {
                return false;
            };
        }

        /// <summary>
        /// Compares against Game.Round each time the filter runs, so a stored filter follows the
        /// game into later rounds.
        /// </summary>
        public Func<T, bool> ThisRound<T>() where T : JournalEntry
        {
            return delegate (T e)
            {
                return e.Round == Game.Round;
            };
        }

        /// <summary>
        /// When the saved model version is at least 2 and both the game and the entry have a turn
        /// index, the test is exact turn-index equality: an entry with TurnIndex 7 passes while the
        /// game's TurnIndex is 7, and one with 6 does not. Otherwise the test is the same round and
        /// the same turn taker as the active turn phase.
        /// </summary>
        public Func<T, bool> ThisTurn<T>() where T : JournalEntry
        {
            return delegate (T e)
            {
                // An entry without a turn phase is attributed to the first turn taker. In the
                // fallback test, it therefore counts as this turn only during that turn taker's
                // turn in the same round.
                TurnTaker entryTurnTaker = Game.TurnTakers.ElementAt(0);
                if (e.TurnPhase != null)
                {
                    entryTurnTaker = e.TurnPhase.TurnTaker;
                }

                if (e != null && this.Game != null && this.Game.ActiveTurnTaker != null)
                {
                    if (this.Game.SavedModelVersion >= 2 && this.Game.TurnIndex != null && e.TurnIndex != null)
                    {
                        return e.TurnIndex.Value == this.Game.TurnIndex.Value;
                    }
                    else
                    {
                        return e.Round == Game.Round && entryTurnTaker.Equals(Game.ActiveTurnPhase.TurnTaker);
                    }
                }

                // Without an active turn taker, no entry is considered part of this turn.
                return false;
            };
        }
    }
}
