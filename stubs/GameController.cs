// Stand-in for the card game engine, which cannot be had here: the game controller. It makes the
// turn taker and card controllers of a game, runs its turns and phases, performs every action
// between the triggers that match it, answers every decision in one place (by default the first
// choice, and yes) and keeps the messages sent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.Sentinels.Engine.Model;

namespace Handelabra.Sentinels.Engine.Controller
{
    public class GameController
    {
        private static readonly TriggerType[] DamageModifierOrder = { TriggerType.RedirectDamage, TriggerType.IncreaseDamage, TriggerType.ReduceDamage, TriggerType.PreventDamage };
        private readonly List<TurnTakerController> _turnTakerControllers;
        private readonly List<Trigger> _triggers = new List<Trigger>();
        private readonly List<StatusEffect> _statusEffects = new List<StatusEffect>();
        // The cards whose triggers are live: those that entered play and have not left it.
        private readonly HashSet<Card> _cardsInPlay = new HashSet<Card>();

        public GameController(Game game)
        {
            Game = game;
            _turnTakerControllers = game.TurnTakers.Select(tt => tt.IsHero ? new HeroTurnTakerController(tt, this) : new TurnTakerController(tt, this)).ToList();
            Game.Journal.Recording = true;
            foreach (Card card in FindCardsWhere(c => c.IsInPlay))
            {
                StartTriggers(card);
            }
        }

        public Game Game { get; private set; }
        public IEnumerable<TurnTakerController> TurnTakerControllers { get { return _turnTakerControllers; } }
        public List<string> Messages { get; } = new List<string>();
        // Called for every decision after its default answer is set; it may set another answer.
        public Action<IDecision> AnswerDecision { get; set; }
        public bool IsGameOver { get; private set; }
        public EndingResult? EndingResult { get; private set; }
        public IEnumerable<StatusEffect> StatusEffects { get { return _statusEffects; } }

        public IEnumerator StartCoroutine(IEnumerator coroutine)
        {
            return coroutine;
        }

        public void ExhaustCoroutine(IEnumerator coroutine)
        {
            while (coroutine.MoveNext())
            {
                if (coroutine.Current is IEnumerator inner)
                {
                    ExhaustCoroutine(inner);
                }
            }
        }

        internal T Decide<T>(T decision) where T : Decision
        {
            if (decision.HasChoices)
            {
                decision.AnswerByDefault();
                AnswerDecision?.Invoke(decision);
                decision.Completed = true;
            }
            return decision;
        }

        internal SelectCardDecision SelectCardNow(HeroTurnTakerController decisionMaker, SelectionType selectionType, IEnumerable<Card> choices, bool optional)
        {
            return Decide(new SelectCardDecision { DecisionMaker = decisionMaker, SelectionType = selectionType, Choices = choices.ToList(), IsOptional = optional });
        }

        /// <summary>
        /// Only appends the text to Messages: priority, cardSource, associatedCards and
        /// showCardSource are ignored here, while the engine shows the message to the players.
        /// </summary>
        public IEnumerator SendMessageAction(string message, Priority priority, CardSource cardSource, IEnumerable<Card> associatedCards = null, bool showCardSource = false)
        {
            Messages.Add(message);
            yield break;
        }

        public IEnumerable<Card> FindCardsWhere(Func<Card, bool> criteria, bool realCardsOnly = false)
        {
            // Every card here is a real card.
            return Game.Cards.Where(criteria).ToList();
        }

        public TurnTakerController FindTurnTakerController(TurnTaker turnTaker)
        {
            return _turnTakerControllers.FirstOrDefault(ttc => ttc.TurnTaker == turnTaker);
        }

        public CardController FindCardController(Card card)
        {
            return _turnTakerControllers.SelectMany(ttc => ttc.CardControllers).FirstOrDefault(cc => cc.Card == card);
        }

        /// <summary>
        /// Only the card's location is checked here, and isPutIntoPlay is ignored; the engine also
        /// applies effects that forbid playing cards.
        /// </summary>
        public CanPlayCardResult CanPlayCard(CardController cardController, bool isPutIntoPlay = false)
        {
            Card card = cardController.Card;
            return card.Location == null || card.IsInPlay || card.IsOutOfGame ? CanPlayCardResult.CannotPlay : CanPlayCardResult.CanPlay;
        }

        public void AddCardPropertyJournalEntry(Card card, string key, List<string> list)
        {
            Game.Journal.RecordCardProperties(card, key, list);
        }

        /// <summary>
        /// allowAutoDecide is ignored. The choice is made through Decide before anything is
        /// yielded, so callers can read storedResults once this coroutine has run. The engine has
        /// the decision maker choose instead.
        /// </summary>
        public IEnumerator SelectCard(HeroTurnTakerController decisionMaker, SelectionType selectionType, IEnumerable<Card> cards, List<SelectCardDecision> storedResults, bool optional, bool allowAutoDecide = true)
        {
            var decision = SelectCardNow(decisionMaker, selectionType, cards, optional);
            storedResults?.Add(decision);
            yield break;
        }

        public IEnumerator SelectCard(HeroTurnTakerController decisionMaker, SelectionType selectionType, LinqCardCriteria criteria, List<SelectCardDecision> storedResults, bool optional)
        {
            return SelectCard(decisionMaker, selectionType, FindCardsWhere(criteria.Criteria), storedResults, optional);
        }

        public IEnumerator PlayCard(TurnTakerController turnTakerController, Card card, bool isPutIntoPlay = false, List<bool> wasCardPlayed = null, Location overridePlayLocation = null, CardSource cardSource = null)
        {
            return DoAction(new PlayCardAction(cardSource, turnTakerController, card, isPutIntoPlay, overridePlayLocation, wasCardPlayed));
        }

        // Each active hero discards from min to max cards (max null: min) from its hand.
        public IEnumerator EachPlayerDiscardsCards(int minNumberOfCardsPerHero, int? maxNumberOfCardsPerHero, List<DiscardCardAction> storedResultsDiscard, bool allowAutoDecideHeroes, int? requiredNumberOfHeroes, bool showCounter, LinqCardCriteria cardCriteria, CardSource cardSource)
        {
            foreach (HeroTurnTakerController hero in _turnTakerControllers.OfType<HeroTurnTakerController>().Where(h => !h.HeroTurnTaker.IsIncapacitatedOrOutOfGame))
            {
                for (int i = 0; i < (maxNumberOfCardsPerHero ?? minNumberOfCardsPerHero); i++)
                {
                    var choices = hero.HeroTurnTaker.Hand.Cards.Where(c => cardCriteria == null || cardCriteria.Criteria(c));
                    Card card = SelectCardNow(hero, SelectionType.DiscardCard, choices, i >= minNumberOfCardsPerHero).SelectedCard;
                    if (card == null)
                    {
                        break;
                    }
                    var discard = new DiscardCardAction(cardSource, card);
                    storedResultsDiscard?.Add(discard);
                    yield return DoAction(discard);
                }
            }
        }

        internal IEnumerator GameOver(EndingResult result, string message, CardSource cardSource)
        {
            IsGameOver = true;
            EndingResult = result;
            return SendMessageAction(message, Priority.High, cardSource);
        }

        // The one place every action passes through: Before triggers (damage redirects first,
        // then increases, reductions and preventions), the effect, then the After triggers.
        public IEnumerator DoAction(GameAction action)
        {
            var before = _triggers.Where(t => t.Timing == TriggerTiming.Before && !t.WhenDestroyed && !t.BeforeLeavesPlay)
                .OrderBy(t => DamageModifierOrder.Contains(t.Types[0]) ? Array.IndexOf(DamageModifierOrder, t.Types[0]) : DamageModifierOrder.Length).ToList();
            foreach (Trigger trigger in before)
            {
                if (!action.IsCancelled && _triggers.Contains(trigger) && trigger.Criteria(action))
                {
                    yield return trigger.Response(action);
                }
            }
            if (action.IsCancelled)
            {
                yield break;
            }
            yield return action.Perform(this);
            foreach (Trigger trigger in _triggers.Where(t => t.Timing == TriggerTiming.After && !t.WhenDestroyed && !t.BeforeLeavesPlay).ToList())
            {
                if (_triggers.Contains(trigger) && trigger.Criteria(action))
                {
                    yield return trigger.Response(action);
                }
            }
        }

        internal void AddTrigger(Trigger trigger)
        {
            _triggers.Add(trigger);
        }

        internal void RemoveTrigger(ITrigger trigger)
        {
            _triggers.Remove((Trigger)trigger);
        }

        private void StartTriggers(Card card)
        {
            _cardsInPlay.Add(card);
            CardController cardController = FindCardController(card);
            cardController.AddTriggers();
            cardController.AddLastTriggers();
        }

        // Moves a card; a card that enters play gets its triggers, one that leaves loses them.
        internal IEnumerator MoveCardNow(Card card, Location destination, bool toBottom, GameAction cause)
        {
            bool leavesPlay = _cardsInPlay.Contains(card) && !destination.IsInPlay;
            if (leavesPlay)
            {
                yield return BeforeLeavingPlay(card, cause);
            }
            Location from = card.Location;
            bool wasTarget = card.IsTarget;
            destination.AddCard(card, toBottom);
            Game.Journal.RecordMoveCard(cause.CardSource?.Card, card, from, destination, toBottom, cause.CardSource?.Card.Owner, cause is MoveCardAction move && move.IsDiscard, null, false);
            if (leavesPlay)
            {
                yield return LeavePlay(card, wasTarget, cause.CardSource);
            }
            else if (!_cardsInPlay.Contains(card) && destination.IsInPlay)
            {
                StartTriggers(card);
                yield return DoAction(new CardEntersPlayAction(cause.CardSource, card));
            }
        }

        private IEnumerator BeforeLeavingPlay(Card card, GameAction cause)
        {
            foreach (Trigger trigger in _triggers.Where(t => t.BeforeLeavesPlay && t.Owner.Card == card).ToList())
            {
                yield return trigger.Response(cause);
            }
        }

        private IEnumerator LeavePlay(Card card, bool wasTarget, CardSource cardSource)
        {
            _cardsInPlay.Remove(card);
            _triggers.RemoveAll(t => t.Owner != null && t.Owner.Card == card);
            foreach (StatusEffect effect in _statusEffects.Where(e => e.EndsWhenCardLeavesPlay == card).ToList())
            {
                yield return DoAction(new ExpireStatusEffectAction(effect));
            }
            if (wasTarget)
            {
                yield return DoAction(new TargetLeavesPlayAction(cardSource, card));
            }
        }

        internal IEnumerator PlayCardNow(PlayCardAction action)
        {
            Card card = action.CardToPlay;
            CardController cardController = FindCardController(card);
            if (CanPlayCard(cardController, action.IsPutIntoPlay) != CanPlayCardResult.CanPlay)
            {
                action.WasCardPlayed?.Add(false);
                yield break;
            }
            Location destination = action.OverridePlayLocation;
            if (destination == null)
            {
                var destinations = new List<MoveCardDestination>();
                yield return cardController.DeterminePlayLocation(destinations, action.IsPutIntoPlay, new List<IDecision>());
                destination = destinations.Select(d => d.Location).FirstOrDefault() ?? card.Owner.PlayArea;
            }
            Messages.Add(card.Title + (action.IsPutIntoPlay ? " is put into play." : " is played."));
            Game.Journal.RecordPlayCard(card, action.ResponsibleTurnTaker, false, action.IsPutIntoPlay, action.CardSource?.Card);
            action.WasCardPlayed?.Add(true);
            yield return MoveCardNow(card, destination, false, action);
            if (!action.IsPutIntoPlay)
            {
                yield return cardController.Play();
            }
            if (card.IsOneShot && card.IsInPlay)
            {
                yield return MoveCardNow(card, card.Owner.Trash, false, action);
            }
        }

        internal IEnumerator DestroyCard(Card card, CardSource cardSource, DealDamageJournalEntry dealDamageEntry = null, List<DestroyCardAction> storedResults = null)
        {
            var action = new DestroyCardAction(cardSource, FindCardController(card), dealDamageEntry);
            storedResults?.Add(action);
            return DoAction(action);
        }

        // A destroyed card goes to its owner's trash; a character card is defeated where it stands.
        internal IEnumerator DestroyCardNow(DestroyCardAction action)
        {
            Card card = action.CardToDestroy.Card;
            if (!_cardsInPlay.Contains(card))
            {
                yield break;
            }
            var whenDestroyed = _triggers.Where(t => t.WhenDestroyed && t.Owner.Card == card).ToList();
            Location from = card.Location;
            bool wasTarget = card.IsTarget;
            Messages.Add(card.Title + (card.IsCharacter ? " is defeated." : " is destroyed."));
            if (card.IsCharacter)
            {
                yield return BeforeLeavingPlay(card, action);
                card.IsFlipped = true;
                yield return LeavePlay(card, wasTarget, action.CardSource);
            }
            else
            {
                yield return MoveCardNow(card, card.Owner.Trash, false, action);
            }
            Game.Journal.RecordDestroyCard(action.CardSource?.Card, card, from, card.Location, wasTarget, action.DealDamageEntry, action.CardSource?.Card);
            foreach (Trigger trigger in whenDestroyed)
            {
                yield return trigger.Response(action);
            }
        }

        internal IEnumerator ChangePhaseNow(PhaseChangeAction action)
        {
            TurnPhase phase = action.ToPhase;
            if (phase.Phase == Phase.Start)
            {
                Game.TurnIndex = (Game.TurnIndex ?? -1) + 1;
                if (phase.TurnTaker == Game.TurnTakers.First())
                {
                    Game.Round++;
                }
            }
            Game.ActiveTurnPhase = phase;
            Game.Journal.RecordPhaseChange(action.FromPhase, phase, (int)phase.Phase);
            if (phase.Phase == Phase.Start)
            {
                foreach (StatusEffect effect in _statusEffects.Where(e => e.EndsAtStartOfTurnOf == phase.TurnTaker).ToList())
                {
                    yield return DoAction(new ExpireStatusEffectAction(effect));
                }
            }
        }

        internal void StartStatusEffect(StatusEffect effect)
        {
            _statusEffects.Add(effect);
            if (effect is IncreaseDamageStatusEffect increase)
            {
                AddTrigger(new Trigger
                {
                    StatusEffect = effect,
                    Criteria = a => a is DealDamageAction dd && (increase.TargetCriteria.IsSpecificCard == null || increase.TargetCriteria.IsSpecificCard == dd.Target),
                    Response = a => IncreaseDamage((DealDamageAction)a, increase.Amount),
                    Types = new[] { TriggerType.IncreaseDamage },
                    Timing = TriggerTiming.Before
                });
            }
        }

        internal void EndStatusEffect(StatusEffect effect)
        {
            _statusEffects.Remove(effect);
            _triggers.RemoveAll(t => t.StatusEffect == effect);
        }

        private IEnumerator IncreaseDamage(DealDamageAction action, int amount)
        {
            Game.Journal.RecordIncreaseDamage(action.DamageSource, action.Target, amount, null);
            action.Amount += amount;
            yield break;
        }

        // Enters the next phase (the next turn's start after an end), then does what the phase
        // does by default: a villain or environment plays the top card of its deck; a hero plays
        // its first playable card, uses its allowed powers and draws.
        public void RunPhase()
        {
            TurnPhase current = Game.ActiveTurnPhase;
            TurnPhase next;
            if (current == null || current.Phase == Phase.End)
            {
                var turnTakers = Game.TurnTakers.ToList();
                next = new TurnPhase(current == null ? turnTakers[0] : turnTakers[(turnTakers.IndexOf(current.TurnTaker) + 1) % turnTakers.Count], Phase.Start);
            }
            else
            {
                Phase phase = current.Phase + 1;
                next = new TurnPhase(current.TurnTaker, current.TurnTaker.IsHero || phase == Phase.PlayCard ? phase : Phase.End);
            }
            ExhaustCoroutine(DoAction(new PhaseChangeAction(current, next)));
            ExhaustCoroutine(DoPhaseActions(next));
        }

        private IEnumerator DoPhaseActions(TurnPhase phase)
        {
            TurnTaker turnTaker = phase.TurnTaker;
            var powersUsed = new HashSet<Card>();
            for (int i = 0; i < phase.PhaseActionCount && !IsGameOver && !(turnTaker.IsHero && turnTaker.ToHero().IsIncapacitatedOrOutOfGame); i++)
            {
                if (phase.Phase == Phase.PlayCard)
                {
                    Card card = turnTaker.IsHero ? turnTaker.ToHero().Hand.Cards.FirstOrDefault(c => CanPlayCard(FindCardController(c)) == CanPlayCardResult.CanPlay) : turnTaker.Deck.TopCard;
                    if (card != null)
                    {
                        yield return PlayCard(FindTurnTakerController(turnTaker), card);
                    }
                }
                else if (phase.Phase == Phase.UsePower)
                {
                    // A card has a power when its controller has its own UsePower.
                    Card card = FindCardsWhere(c => c.Owner == turnTaker && c.IsInPlayAndHasGameText && !powersUsed.Contains(c)
                        && FindCardController(c).GetType().GetMethod("UsePower").DeclaringType != typeof(CardController)).FirstOrDefault();
                    if (card != null)
                    {
                        powersUsed.Add(card);
                        Messages.Add(turnTaker.Name + " uses the power of " + card.Title + ".");
                        Game.Journal.RecordUsePower(card, 0, 1, card, turnTaker.ToHero(), false, null, null, null);
                        yield return FindCardController(card).UsePower(0);
                    }
                }
                else if (phase.Phase == Phase.DrawCard)
                {
                    yield return DoAction(new DrawCardAction(null, turnTaker.ToHero()));
                }
            }
        }
    }
}
