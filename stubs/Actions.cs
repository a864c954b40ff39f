// Stand-in for the card game engine, which cannot be had here: game actions, triggers, status
// effects, decisions and card criteria. Every effect is a GameAction that GameController.DoAction
// runs between the Before and the After triggers that match it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.Sentinels.Engine.Controller;

namespace Handelabra.Sentinels.Engine.Model
{
    public enum TriggerType { PutIntoPlay, DealDamage, DestroyCard, PlayCard, GameOver, RemoveFromGame, AddTrigger, RemoveTrigger, RedirectDamage, IncreaseDamage, ReduceDamage, PreventDamage, GainHP, IncreasePhaseActionCount }

    public enum TriggerTiming { Before, After }

    public enum Priority { High, Medium }

    public enum SelectionType { ShuffleTrashIntoDeck, DestroyCard, RevealCardsFromDeck, DiscardCard, HeroCharacterCard, RedirectDamage, SelectTargetNoDamage, SelectTarget, GainHP, PlayCard, MoveCard, MoveCardNextToCard, DrawCard, ActivateEffect }

    public enum RevealedCardDisplay { None, Message }

    public enum CanPlayCardResult { CanPlay, CannotPlay }

    public interface ITrigger
    {
        CardSource CardSource { get; }
    }

    internal class Trigger : ITrigger
    {
        public CardSource CardSource { get; set; }
        public CardController Owner;
        public Func<GameAction, bool> Criteria;
        public Func<GameAction, IEnumerator> Response;
        public TriggerType[] Types;
        public TriggerTiming Timing;
        // Run by the engine itself while this card is destroyed, or just before it leaves play.
        public bool WhenDestroyed;
        public bool BeforeLeavesPlay;
        // Set for the trigger through which an IncreaseDamageStatusEffect works.
        public StatusEffect StatusEffect;
    }

    public abstract class GameAction
    {
        protected GameAction(CardSource cardSource)
        {
            CardSource = cardSource;
        }

        public CardSource CardSource { get; private set; }
        public bool IsCancelled { get; set; }
        internal abstract IEnumerator Perform(GameController gameController);
    }

    public class DealDamageAction : GameAction
    {
        public DealDamageAction(CardSource cardSource, Card source, Card target, int amount, DamageType damageType) : base(cardSource)
        {
            DamageSource = source;
            Target = target;
            Amount = amount;
            DamageType = damageType;
        }

        public Card DamageSource { get; private set; }
        public Card Target { get; internal set; }
        public int Amount { get; internal set; }
        public DamageType DamageType { get; private set; }
        internal int NumberOfTimesRedirected { get; set; }
        public bool DidDealDamage { get; private set; }

        internal override IEnumerator Perform(GameController gameController)
        {
            if (!Target.IsTarget || !Target.IsInPlay || Amount <= 0)
            {
                yield break;
            }
            Target.HitPoints -= Amount;
            DidDealDamage = true;
            gameController.Messages.Add(DamageSource.Title + " deals " + Target.Title + " " + Amount + " " + DamageType.ToString().ToLower() + " damage.");
            var entry = gameController.Game.Journal.RecordDealDamage(DamageSource, Target, Amount, DamageType, CardSource?.Card, NumberOfTimesRedirected);
            if (Target.HitPoints <= 0)
            {
                yield return gameController.DestroyCard(Target, CardSource, entry);
            }
        }
    }

    public class GainHPAction : GameAction
    {
        public GainHPAction(CardSource cardSource, Card target, int amount) : base(cardSource)
        {
            Target = target;
            Amount = amount;
        }

        public Card Target { get; private set; }
        public int Amount { get; private set; }

        internal override IEnumerator Perform(GameController gameController)
        {
            if (Target.IsTarget && Target.IsInPlay)
            {
                int before = Target.HitPoints.Value;
                Target.HitPoints = Math.Min(Target.MaximumHitPoints.Value, before + Amount);
                gameController.Game.Journal.RecordGainHP(CardSource?.Card, Target, Target.HitPoints.Value - before, Target.HitPoints.Value);
            }
            yield break;
        }
    }

    public class MoveCardAction : GameAction
    {
        public MoveCardAction(CardSource cardSource, Card card, Location destination, bool toBottom = false) : base(cardSource)
        {
            CardToMove = card;
            Destination = destination;
            ToBottom = toBottom;
        }

        public Card CardToMove { get; private set; }
        public Location Destination { get; private set; }
        public bool ToBottom { get; private set; }
        public virtual bool IsDiscard { get { return false; } }

        internal override IEnumerator Perform(GameController gameController)
        {
            return gameController.MoveCardNow(CardToMove, Destination, ToBottom, this);
        }
    }

    public class DiscardCardAction : MoveCardAction
    {
        public DiscardCardAction(CardSource cardSource, Card card) : base(cardSource, card, card.Owner.Trash)
        {
        }

        public override bool IsDiscard { get { return true; } }
    }

    public class PlayCardAction : GameAction
    {
        public PlayCardAction(CardSource cardSource, TurnTakerController responsible, Card card, bool isPutIntoPlay, Location overridePlayLocation, List<bool> wasCardPlayed) : base(cardSource)
        {
            ResponsibleTurnTaker = responsible?.TurnTaker;
            CardToPlay = card;
            IsPutIntoPlay = isPutIntoPlay;
            OverridePlayLocation = overridePlayLocation;
            WasCardPlayed = wasCardPlayed;
        }

        public TurnTaker ResponsibleTurnTaker { get; private set; }
        public Card CardToPlay { get; private set; }
        public bool IsPutIntoPlay { get; private set; }
        public Location OverridePlayLocation { get; private set; }
        internal List<bool> WasCardPlayed { get; private set; }

        internal override IEnumerator Perform(GameController gameController)
        {
            return gameController.PlayCardNow(this);
        }
    }

    public class DestroyCardAction : GameAction
    {
        public DestroyCardAction(CardSource cardSource, CardController cardToDestroy, DealDamageJournalEntry dealDamageEntry = null) : base(cardSource)
        {
            CardToDestroy = cardToDestroy;
            DealDamageEntry = dealDamageEntry;
        }

        public CardController CardToDestroy { get; private set; }
        internal DealDamageJournalEntry DealDamageEntry { get; private set; }

        internal override IEnumerator Perform(GameController gameController)
        {
            return gameController.DestroyCardNow(this);
        }
    }

    public class DrawCardAction : GameAction
    {
        public DrawCardAction(CardSource cardSource, HeroTurnTaker hero) : base(cardSource)
        {
            HeroTurnTaker = hero;
        }

        public HeroTurnTaker HeroTurnTaker { get; private set; }
        public Card DrawnCard { get; private set; }
        public bool DidDrawCard { get { return DrawnCard != null; } }

        internal override IEnumerator Perform(GameController gameController)
        {
            DrawnCard = HeroTurnTaker.Deck.TopCard;
            // An empty deck leaves DrawnCard null here, so nothing is drawn or recorded; the
            // engine instead shuffles the trash into the deck and draws from that.
            if (DrawnCard != null)
            {
                yield return gameController.MoveCardNow(DrawnCard, HeroTurnTaker.Hand, false, this);
                gameController.Game.Journal.RecordDrawCard(HeroTurnTaker, DrawnCard, false, CardSource?.Card);
            }
        }
    }

    public class PhaseChangeAction : GameAction
    {
        public PhaseChangeAction(TurnPhase fromPhase, TurnPhase toPhase) : base(null)
        {
            FromPhase = fromPhase;
            ToPhase = toPhase;
        }

        public TurnPhase FromPhase { get; private set; }
        public TurnPhase ToPhase { get; private set; }

        internal override IEnumerator Perform(GameController gameController)
        {
            return gameController.ChangePhaseNow(this);
        }
    }

    public class AddStatusEffectAction : GameAction
    {
        public AddStatusEffectAction(CardSource cardSource, StatusEffect statusEffect) : base(cardSource)
        {
            StatusEffect = statusEffect;
        }

        public StatusEffect StatusEffect { get; private set; }

        internal override IEnumerator Perform(GameController gameController)
        {
            gameController.StartStatusEffect(StatusEffect);
            yield break;
        }
    }

    public class ExpireStatusEffectAction : GameAction
    {
        public ExpireStatusEffectAction(StatusEffect statusEffect) : base(null)
        {
            StatusEffect = statusEffect;
        }

        public StatusEffect StatusEffect { get; private set; }

        internal override IEnumerator Perform(GameController gameController)
        {
            gameController.EndStatusEffect(StatusEffect);
            yield break;
        }
    }

    // A target leaving play: moved out of play, destroyed, or a character card defeated where it stands.
    public class TargetLeavesPlayAction : GameAction
    {
        public TargetLeavesPlayAction(CardSource cardSource, Card target) : base(cardSource)
        {
            TargetLeavingPlay = target;
        }

        public Card TargetLeavingPlay { get; private set; }

        internal override IEnumerator Perform(GameController gameController)
        {
            gameController.Game.Journal.RecordTargetLeavesPlay(CardSource?.Card, TargetLeavingPlay);
            yield break;
        }
    }

    public class CardEntersPlayAction : GameAction
    {
        public CardEntersPlayAction(CardSource cardSource, Card card) : base(cardSource)
        {
            CardEnteringPlay = card;
        }

        public Card CardEnteringPlay { get; private set; }

        internal override IEnumerator Perform(GameController gameController)
        {
            gameController.Game.Journal.RecordCardEntersPlay(CardSource?.Card, CardEnteringPlay);
            if (CardEnteringPlay.IsTarget)
            {
                gameController.Game.Journal.RecordTargetEntersPlay(CardSource?.Card, CardEnteringPlay);
            }
            yield break;
        }
    }

    public abstract class StatusEffect
    {
        internal TurnTaker EndsAtStartOfTurnOf { get; private set; }
        internal Card EndsWhenCardLeavesPlay { get; private set; }

        public void UntilStartOfNextTurn(TurnTaker turnTaker)
        {
            EndsAtStartOfTurnOf = turnTaker;
        }

        public void UntilCardLeavesPlay(Card card)
        {
            EndsWhenCardLeavesPlay = card;
        }
    }

    public class CardCriteria
    {
        public Card IsSpecificCard { get; set; }
    }

    public class IncreaseDamageStatusEffect : StatusEffect
    {
        public IncreaseDamageStatusEffect(int amount)
        {
            Amount = amount;
            TargetCriteria = new CardCriteria();
        }

        public int Amount { get; private set; }
        public CardCriteria TargetCriteria { get; private set; }
    }

    // Lets a turn taker, or a card, activate the effects of the named form.
    public class ActivateEffectStatusEffect : StatusEffect
    {
        public ActivateEffectStatusEffect(TurnTaker turnTaker, Card card, string effectName)
        {
            TurnTaker = turnTaker;
            Card = card;
            EffectName = effectName;
        }

        public TurnTaker TurnTaker { get; private set; }
        public Card Card { get; private set; }
        public string EffectName { get; private set; }
    }

    public class LinqCardCriteria
    {
        private readonly string _description;
        private readonly bool _useCardsSuffix;

        public LinqCardCriteria(Func<Card, bool> criteria, string description = "", bool useCardsSuffix = true)
        {
            Criteria = criteria;
            _description = description;
            _useCardsSuffix = useCardsSuffix;
        }

        // The original criteria with one more condition.
        public LinqCardCriteria(LinqCardCriteria original, Func<Card, bool> additionalCriteria)
            : this(c => original.Criteria(c) && additionalCriteria(c), original._description, original._useCardsSuffix)
        {
        }

        public Func<Card, bool> Criteria { get; private set; }

        public string GetDescription()
        {
            return GetDescription(2);
        }

        public string GetDescription(int numberOfCards)
        {
            return _useCardsSuffix ? (_description + (numberOfCards == 1 ? " card" : " cards")).Trim() : _description;
        }
    }

    public class LinqTurnTakerCriteria
    {
        public LinqTurnTakerCriteria(Func<TurnTaker, bool> criteria, string description = null)
        {
            Criteria = criteria;
            Description = description;
        }

        public Func<TurnTaker, bool> Criteria { get; private set; }
        public string Description { get; private set; }
    }

    public class MoveCardDestination
    {
        public MoveCardDestination(Location location)
        {
            Location = location;
        }

        public Location Location { get; private set; }
    }

    public interface IDecision
    {
        SelectionType SelectionType { get; }
        bool Completed { get; }
    }

    // Answered in one place: GameController.Decide.
    public abstract class Decision : IDecision
    {
        public HeroTurnTakerController DecisionMaker { get; internal set; }
        public SelectionType SelectionType { get; internal set; }
        public bool Completed { get; internal set; }
        internal abstract bool HasChoices { get; }
        internal abstract void AnswerByDefault();
    }

    public class YesNoDecision : Decision
    {
        public Card Card { get; internal set; }
        public int? Amount { get; internal set; }
        public bool? Answer { get; set; }
        internal override bool HasChoices { get { return true; } }
        internal override void AnswerByDefault() { Answer = true; }
    }

    public class SelectCardDecision : Decision
    {
        public IEnumerable<Card> Choices { get; internal set; }
        public bool IsOptional { get; internal set; }
        // Null when an optional choice is declined.
        public Card SelectedCard { get; set; }
        internal override bool HasChoices { get { return Choices.Any(); } }
        internal override void AnswerByDefault() { SelectedCard = Choices.First(); }
    }

    public class SelectTurnTakerDecision : Decision
    {
        public IEnumerable<TurnTaker> Choices { get; internal set; }
        public TurnTaker SelectedTurnTaker { get; set; }
        internal override bool HasChoices { get { return Choices.Any(); } }
        internal override void AnswerByDefault() { SelectedTurnTaker = Choices.First(); }
    }

    public class SelectFromBoxDecision : Decision
    {
        // Each choice is a deck identifier and a card identifier (or promo identifier).
        public IEnumerable<KeyValuePair<string, string>> Choices { get; internal set; }
        public string SelectedTurnTakerIdentifier { get; set; }
        public string SelectedIdentifier { get; set; }
        internal override bool HasChoices { get { return Choices.Any(); } }

        internal override void AnswerByDefault()
        {
            SelectedTurnTakerIdentifier = Choices.First().Key;
            SelectedIdentifier = Choices.First().Value;
        }
    }
}
