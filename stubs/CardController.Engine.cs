// Stand-in for the card game engine, which cannot be had here: the engine's half of the partial
// CardController (src/CardController.cs holds the project's half). Each member does its plain
// effect through the stand-in GameController.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.Sentinels.Engine.Model;

namespace Handelabra.Sentinels.Engine.Controller
{
    public partial class CardController
    {
        public CardController(Card card, TurnTakerController turnTakerController)
        {
            Card = card;
            TurnTakerController = turnTakerController;
            SpecialStringMaker = new SpecialStringMaker(this);
        }

        public Card Card { get; private set; }
        public TurnTakerController TurnTakerController { get; private set; }
        public TurnTaker TurnTaker { get { return TurnTakerController.TurnTaker; } }
        public GameController GameController { get { return TurnTakerController.GameController; } }
        public HeroTurnTakerController DecisionMaker { get { return TurnTakerController as HeroTurnTakerController; } }
        public Journal Journal { get { return GameController.Game.Journal; } }
        public Card CharacterCard { get { return TurnTaker.CharacterCard; } }
        public SpecialStringMaker SpecialStringMaker { get; private set; }
        /// <summary>
        /// Always false in this stub, so code such as ShouldActivateEffect takes the
        /// GameController.ExhaustCoroutine branch; in the engine it is true when running inside
        /// Unity, and those callers then yield to StartCoroutine.
        /// </summary>
        protected bool UseUnityCoroutines { get { return false; } }
        public virtual bool AllowFastCoroutinesDuringPretend { get { return true; } }

        public CardSource GetCardSource()
        {
            return new CardSource(this);
        }

        public virtual IEnumerator Play()
        {
            yield break;
        }

        public virtual IEnumerator UsePower(int index = 0)
        {
            yield break;
        }

        public virtual void AddTriggers()
        {
        }

        public virtual void AddLastTriggers()
        {
        }

        public virtual IEnumerator DeterminePlayLocation(List<MoveCardDestination> storedResults, bool isPutIntoPlay, List<IDecision> decisionSources, Location overridePlayArea = null, LinqTurnTakerCriteria additionalTurnTakerCriteria = null)
        {
            storedResults.Add(new MoveCardDestination(overridePlayArea ?? Card.Owner.PlayArea));
            yield break;
        }

        public virtual bool CanOrderAffectOutcome(GameAction action)
        {
            return false;
        }

        #region Finding

        protected IEnumerable<Card> FindCardsWhere(Func<Card, bool> criteria, bool realCardsOnly = false)
        {
            return GameController.FindCardsWhere(criteria, realCardsOnly);
        }

        protected Card FindCard(string identifier)
        {
            return FindCardsWhere(c => c.Identifier == identifier).FirstOrDefault();
        }

        protected CardController FindCardController(Card card)
        {
            return GameController.FindCardController(card);
        }

        protected IEnumerable<TurnTaker> FindTurnTakersWhere(Func<TurnTaker, bool> criteria)
        {
            return GameController.Game.TurnTakers.Where(criteria).ToList();
        }

        protected TurnTakerController FindTurnTakerController(TurnTaker turnTaker)
        {
            return GameController.FindTurnTakerController(turnTaker);
        }

        protected HeroTurnTakerController FindHeroTurnTakerController(HeroTurnTaker hero)
        {
            return ToHeroTurnTakerController(hero);
        }

        protected HeroTurnTakerController ToHeroTurnTakerController(TurnTaker turnTaker)
        {
            return FindTurnTakerController(turnTaker) as HeroTurnTakerController;
        }

        protected TurnTakerController FindEnvironment()
        {
            return GameController.TurnTakerControllers.First(ttc => ttc.TurnTaker.IsEnvironment);
        }

        protected Card GetCardThisCardIsNextTo()
        {
            return Card.Location?.OwnerCard;
        }

        protected Card GetRevealedCard(List<Card> revealedCards)
        {
            return revealedCards.FirstOrDefault();
        }

        protected Card GetSelectedCard(List<SelectCardDecision> storedResults)
        {
            return storedResults.Where(d => d.Completed).Select(d => d.SelectedCard).FirstOrDefault();
        }

        protected bool DidPlayerAnswerYes(List<YesNoDecision> storedResults)
        {
            return storedResults.Any(d => d.Completed && d.Answer == true);
        }

        protected bool DidDealDamage(List<DealDamageAction> storedResults)
        {
            return storedResults.Any(d => d.DidDealDamage);
        }

        protected int GetNumberOfCardsDrawn(List<DrawCardAction> storedResults)
        {
            return storedResults.Count(d => d.DidDrawCard);
        }

        #endregion

        #region Triggers

        private ITrigger AddTrigger(Func<GameAction, bool> criteria, Func<GameAction, IEnumerator> response, TriggerType[] types, TriggerTiming timing, bool whenDestroyed = false, bool beforeLeavesPlay = false)
        {
            var trigger = new Trigger { Owner = this, CardSource = GetCardSource(), Criteria = criteria, Response = response, Types = types, Timing = timing, WhenDestroyed = whenDestroyed, BeforeLeavesPlay = beforeLeavesPlay };
            GameController.AddTrigger(trigger);
            return trigger;
        }

        protected ITrigger AddTrigger<T>(Func<T, bool> criteria, Func<T, IEnumerator> response, TriggerType type, TriggerTiming timing) where T : GameAction
        {
            return AddTrigger(a => a is T t && criteria(t), a => response((T)a), new[] { type }, timing);
        }

        protected void RemoveTrigger(ITrigger trigger)
        {
            GameController.RemoveTrigger(trigger);
        }

        protected void AddStartOfTurnTrigger(Func<TurnTaker, bool> criteria, Func<PhaseChangeAction, IEnumerator> response, params TriggerType[] types)
        {
            AddTrigger(a => a is PhaseChangeAction p && p.ToPhase.Phase == Phase.Start && criteria(p.ToPhase.TurnTaker), a => response((PhaseChangeAction)a), types, TriggerTiming.After);
        }

        protected void AddEndOfTurnTrigger(Func<TurnTaker, bool> criteria, Func<PhaseChangeAction, IEnumerator> response, params TriggerType[] types)
        {
            AddTrigger(a => a is PhaseChangeAction p && p.ToPhase.Phase == Phase.End && criteria(p.ToPhase.TurnTaker), a => response((PhaseChangeAction)a), types, TriggerTiming.After);
        }

        protected void AddReduceDamageTrigger(Func<Card, bool> targetCriteria, int amount)
        {
            AddTrigger(a => a is DealDamageAction dd && targetCriteria(dd.Target), a => ReduceDamage((DealDamageAction)a, amount), new[] { TriggerType.ReduceDamage }, TriggerTiming.Before);
        }

        private IEnumerator ReduceDamage(DealDamageAction action, int amount)
        {
            Journal.RecordReduceDamage(action.DamageSource, action.Target, Math.Min(amount, action.Amount), Card);
            action.Amount = Math.Max(0, action.Amount - amount);
            yield break;
        }

        protected void AddPreventDamageTrigger(Func<DealDamageAction, bool> criteria)
        {
            AddTrigger(a => a is DealDamageAction dd && criteria(dd), a => PreventDamage((DealDamageAction)a), new[] { TriggerType.PreventDamage }, TriggerTiming.Before);
        }

        private IEnumerator PreventDamage(DealDamageAction action)
        {
            Journal.RecordImmuneToDamage(action.DamageSource, action.Target, action.Amount, Card);
            action.IsCancelled = true;
            yield break;
        }

        protected void AddWhenDestroyedTrigger(Func<DestroyCardAction, IEnumerator> response, TriggerType type)
        {
            AddTrigger(a => true, a => response((DestroyCardAction)a), new[] { type }, TriggerTiming.After, whenDestroyed: true);
        }

        protected void AddBeforeLeavesPlayAction(Func<GameAction, IEnumerator> response, TriggerType type)
        {
            AddTrigger(a => true, response, new[] { type }, TriggerTiming.Before, beforeLeavesPlay: true);
        }

        // Each time the phase of a matching turn taker begins, it allows that many more actions.
        protected void AddAdditionalPhaseActionTrigger(Func<TurnTaker, bool> criteria, Phase phase, int amount)
        {
            AddTrigger(a => a is PhaseChangeAction p && p.ToPhase.Phase == phase && criteria(p.ToPhase.TurnTaker), a => AddPhaseActions(((PhaseChangeAction)a).ToPhase, amount), new[] { TriggerType.IncreasePhaseActionCount }, TriggerTiming.After);
        }

        // Allows more actions in the phase now under way, when it is that phase of this card's owner.
        protected IEnumerator AddAdditionalPhaseActionPlay(Phase phase, int amount)
        {
            TurnPhase active = GameController.Game.ActiveTurnPhase;
            if (active != null && active.Phase == phase && active.TurnTaker == TurnTaker)
            {
                yield return AddPhaseActions(active, amount);
            }
        }

        private IEnumerator AddPhaseActions(TurnPhase phase, int amount)
        {
            phase.PhaseActionCount += amount;
            yield break;
        }

        #endregion

        #region Actions

        protected IEnumerator SendMessage(string message, Priority priority, IEnumerable<Card> associatedCards = null, bool showCardSource = false)
        {
            return GameController.SendMessageAction(message, priority, GetCardSource(), associatedCards, showCardSource);
        }

        protected IEnumerator GameOver(EndingResult result, string message)
        {
            return GameController.GameOver(result, message, GetCardSource());
        }

        protected IEnumerator PlayCard(Card card, bool isPutIntoPlay = false, List<bool> wasCardPlayed = null, bool optional = false, Location overridePlayLocation = null)
        {
            return GameController.PlayCard(TurnTakerController, card, isPutIntoPlay, wasCardPlayed, overridePlayLocation, GetCardSource());
        }

        protected IEnumerator SelectAndPlayCard(HeroTurnTakerController decisionMaker, Func<Card, bool> criteria, bool optional = false, bool isPutIntoPlay = false)
        {
            var choices = FindCardsWhere(c => criteria(c) && GameController.CanPlayCard(FindCardController(c), isPutIntoPlay) == CanPlayCardResult.CanPlay);
            Card card = GameController.SelectCardNow(decisionMaker, SelectionType.PlayCard, choices, optional).SelectedCard;
            if (card != null)
            {
                yield return PlayCard(card, isPutIntoPlay);
            }
        }

        protected IEnumerator PlayCards(HeroTurnTakerController decisionMaker, Func<Card, bool> criteria, bool optional, bool isPutIntoPlay, int numberOfCards, List<bool> wasCardPlayed = null, bool requiredCards = false, int? requiredNumberOfCards = null, string cardDescription = null)
        {
            for (int i = 0; i < numberOfCards; i++)
            {
                // This stub hands wasCardPlayed to nothing, so that list stays as passed in; the
                // engine adds to it whether each card was played.
                yield return SelectAndPlayCard(decisionMaker, criteria, optional, isPutIntoPlay);
            }
        }

        protected IEnumerator PlayTopCardOfDeck(TurnTakerController turnTakerController, bool optional, int numberOfCards, bool isPutIntoPlay, List<bool> wasCardPlayed, List<Card> playedCards, HeroTurnTakerController decisionMaker, bool showDeckFirst, Location overrideDeck, bool shuffleAfterwards, bool evenIfCannotPlay, bool showMessage)
        {
            for (int i = 0; i < numberOfCards; i++)
            {
                Card card = turnTakerController.TurnTaker.Deck.TopCard;
                // An empty deck ends the loop in this stub; the engine instead shuffles the trash
                // into the deck and plays from that.
                if (card == null)
                {
                    yield break;
                }
                if (showMessage)
                {
                    yield return SendMessage(Card.Title + " plays the top card of " + turnTakerController.TurnTaker.Deck.GetFriendlyName() + ".", Priority.Medium);
                }
                playedCards?.Add(card);
                yield return PlayCard(card, isPutIntoPlay, wasCardPlayed);
            }
        }

        protected IEnumerator ShuffleLocation(Location location)
        {
            location.Shuffle(GameController.Game.Random);
            yield break;
        }

        protected IEnumerator ShuffleTrashIntoDeck(TurnTaker turnTaker)
        {
            foreach (Card card in turnTaker.Trash.Cards.ToList())
            {
                yield return GameController.DoAction(new MoveCardAction(GetCardSource(), card, turnTaker.Deck));
            }
            yield return ShuffleLocation(turnTaker.Deck);
        }

        protected IEnumerator MoveCard(Card card, Location destination, bool toBottom = false, bool isPutIntoPlay = false, bool playIfMovingToPlayArea = false, bool showMessage = false, bool isDiscard = false, List<IDecision> decisionSources = null, CardSource cardSource = null)
        {
            if (playIfMovingToPlayArea && destination.IsInPlay)
            {
                yield return GameController.PlayCard(TurnTakerController, card, isPutIntoPlay, null, destination, cardSource);
                yield break;
            }
            if (showMessage)
            {
                yield return SendMessage(card.Title + " is moved to " + destination.GetFriendlyName() + ".", Priority.Medium);
            }
            yield return GameController.DoAction(isDiscard ? new DiscardCardAction(cardSource, card) : new MoveCardAction(cardSource, card, destination, toBottom));
        }

        protected IEnumerator DestroyCard(Card card)
        {
            return GameController.DestroyCard(card, GetCardSource());
        }

        protected IEnumerator SelectAndDestroyCards(HeroTurnTakerController decisionMaker, LinqCardCriteria criteria, int? numberOfCards, bool optional = false, int? requiredNumberOfCards = null, List<SelectCardDecision> storedResultsDecisions = null, List<DestroyCardAction> storedResultsAction = null)
        {
            for (int i = 0; numberOfCards == null || i < numberOfCards; i++)
            {
                var choices = FindCardsWhere(c => c.IsInPlayAndHasGameText && criteria.Criteria(c));
                var decision = GameController.SelectCardNow(decisionMaker, SelectionType.DestroyCard, choices, optional || i >= (requiredNumberOfCards ?? numberOfCards ?? 0));
                storedResultsDecisions?.Add(decision);
                if (decision.SelectedCard == null)
                {
                    yield break;
                }
                yield return GameController.DestroyCard(decision.SelectedCard, GetCardSource(), null, storedResultsAction);
            }
        }

        // Discards, one after another, every card that matches.
        protected IEnumerator DiscardCards(HeroTurnTakerController decisionMaker, LinqCardCriteria criteria)
        {
            var done = new HashSet<Card>();
            Card card;
            while ((card = GameController.SelectCardNow(decisionMaker, SelectionType.DiscardCard, FindCardsWhere(c => criteria.Criteria(c) && !done.Contains(c)), false).SelectedCard) != null)
            {
                done.Add(card);
                yield return GameController.DoAction(new DiscardCardAction(GetCardSource(), card));
            }
        }

        protected IEnumerator DealDamage(Card source, Func<Card, bool> targetCriteria, int amount, DamageType damageType, List<DealDamageAction> storedDamage = null)
        {
            foreach (Card target in FindCardsWhere(c => c.IsTarget && c.IsInPlay && targetCriteria(c)))
            {
                yield return DealDamage(source, target, amount, damageType, storedDamage);
            }
        }

        private IEnumerator DealDamage(Card source, Card target, int amount, DamageType damageType, List<DealDamageAction> storedResults)
        {
            var action = new DealDamageAction(GetCardSource(), source, target, amount, damageType);
            storedResults?.Add(action);
            yield return GameController.DoAction(action);
        }

        protected IEnumerator SelectTargetAndDealDamage(Card source, int amount, DamageType damageType, bool optional = false)
        {
            Card target = GameController.SelectCardNow(DecisionMaker, SelectionType.SelectTarget, FindCardsWhere(c => c.IsTarget && c.IsInPlay), optional).SelectedCard;
            if (target != null)
            {
                yield return DealDamage(source, target, amount, damageType, null);
            }
        }

        // Up to maxNumberOfTargets targets, each chosen in turn, of which the first numberOfTargets
        // must be chosen; it stops once additionalConditions returns true.
        protected IEnumerator SelectTargetsAndDealDamage(Card source, int maxNumberOfTargets, DamageType damageType, int amount, bool optional = false, int? numberOfTargets = null, Func<Card, bool> additionalCriteria = null, bool ignoreBattleZone = false, Func<Card, bool> dynamicTargets = null, List<SelectCardDecision> storedResultsDecisions = null, List<DealDamageAction> storedResultsAction = null, List<SelectCardDecision> selectTargetsDecisions = null, List<DealDamageAction> selectTargetsDecisionsAction = null, bool requiredDecisions = false, SpecialStringMaker specialStringMaker = null, Func<bool> additionalConditions = null)
        {
            var chosen = new List<Card>();
            for (int i = 0; i < maxNumberOfTargets && !(additionalConditions?.Invoke() ?? false); i++)
            {
                var choices = FindCardsWhere(c => c.IsTarget && c.IsInPlay && !chosen.Contains(c) && (additionalCriteria == null || additionalCriteria(c)));
                var decision = GameController.SelectCardNow(DecisionMaker, SelectionType.SelectTarget, choices, optional || i >= (numberOfTargets ?? maxNumberOfTargets));
                storedResultsDecisions?.Add(decision);
                if (decision.SelectedCard == null)
                {
                    yield break;
                }
                chosen.Add(decision.SelectedCard);
                yield return DealDamage(source, decision.SelectedCard, amount, damageType, storedResultsAction);
            }
        }

        protected IEnumerator RedirectDamage(DealDamageAction action, Card newTarget, bool optional = false)
        {
            if (newTarget != null)
            {
                Journal.RecordRedirectDamage(action.Target, newTarget, action.Amount, Card);
                action.Target = newTarget;
                action.NumberOfTimesRedirected++;
            }
            yield break;
        }

        protected IEnumerator GainHP(Card target, int amount)
        {
            return GameController.DoAction(new GainHPAction(GetCardSource(), target, amount));
        }

        protected IEnumerator GainHP(HeroTurnTakerController decisionMaker, Func<Card, bool> criteria, int amount)
        {
            Card target = GameController.SelectCardNow(decisionMaker, SelectionType.GainHP, FindCardsWhere(c => c.IsTarget && c.IsInPlay && criteria(c)), false).SelectedCard;
            if (target != null)
            {
                yield return GainHP(target, amount);
            }
        }

        // Draws one card at a time, each asked for when optional or upTo; it stops once
        // additionalConditions returns true.
        protected IEnumerator DrawCards(HeroTurnTakerController hero, int numberOfCards, bool optional = false, bool upTo = false, List<DrawCardAction> storedResults = null, bool allowAutoDraw = true, Func<bool> additionalConditions = null)
        {
            for (int i = 0; i < numberOfCards && !(additionalConditions?.Invoke() ?? false); i++)
            {
                if ((optional || upTo) && GameController.Decide(new YesNoDecision { DecisionMaker = hero, SelectionType = SelectionType.DrawCard }).Answer != true)
                {
                    yield break;
                }
                var draw = new DrawCardAction(GetCardSource(), hero.HeroTurnTaker);
                storedResults?.Add(draw);
                yield return GameController.DoAction(draw);
            }
        }

        protected IEnumerator SelectHeroToDrawCards(HeroTurnTakerController decisionMaker, int numberOfCards, bool optional = false, Func<bool> additionalConditions = null)
        {
            var heroes = FindTurnTakersWhere(tt => tt.IsHero && !tt.ToHero().IsIncapacitatedOrOutOfGame);
            TurnTaker hero = GameController.Decide(new SelectTurnTakerDecision { DecisionMaker = decisionMaker, SelectionType = SelectionType.DrawCard, Choices = heroes }).SelectedTurnTaker;
            if (hero != null)
            {
                yield return DrawCards(ToHeroTurnTakerController(hero), numberOfCards, optional, false, null, true, additionalConditions);
            }
        }

        protected IEnumerator MakeYesNoDecision(HeroTurnTakerController decisionMaker, SelectionType selectionType, List<YesNoDecision> storedResults, int? amount = null)
        {
            storedResults?.Add(GameController.Decide(new YesNoDecision { DecisionMaker = decisionMaker, SelectionType = selectionType, Amount = amount }));
            yield break;
        }

        protected IEnumerator MakeYesNoAmountDecision(HeroTurnTakerController decisionMaker, SelectionType selectionType, int amount, List<YesNoDecision> storedResults = null)
        {
            return MakeYesNoDecision(decisionMaker, selectionType, storedResults, amount);
        }

        // Asks whether to discard the card, and discards it on a yes.
        protected IEnumerator MakeYesNoDiscardCardDecision(HeroTurnTakerController decisionMaker, SelectionType selectionType, Card card, List<YesNoDecision> storedResults)
        {
            var decision = GameController.Decide(new YesNoDecision { DecisionMaker = decisionMaker, SelectionType = selectionType, Card = card });
            storedResults?.Add(decision);
            if (decision.Answer == true)
            {
                yield return GameController.DoAction(new DiscardCardAction(GetCardSource(), card));
            }
        }

        protected IEnumerator AddStatusEffect(StatusEffect statusEffect, bool showMessage = true)
        {
            return GameController.DoAction(new AddStatusEffectAction(GetCardSource(), statusEffect));
        }

        protected IEnumerator SelectTurnTakersAndDoAction(HeroTurnTakerController decisionMaker, LinqTurnTakerCriteria criteria, SelectionType selectionType, Func<TurnTaker, IEnumerator> actionWithTurnTaker, int? numberOfTurnTakers = null, bool optional = false, int? requiredDecisions = null, List<SelectTurnTakerDecision> storedResults = null, bool allowAutoDecide = true, IEnumerable<Card> associatedCards = null)
        {
            var done = new List<TurnTaker>();
            while (numberOfTurnTakers == null || done.Count < numberOfTurnTakers)
            {
                var decision = GameController.Decide(new SelectTurnTakerDecision { DecisionMaker = decisionMaker, SelectionType = selectionType, Choices = FindTurnTakersWhere(tt => !done.Contains(tt) && criteria.Criteria(tt)) });
                storedResults?.Add(decision);
                if (decision.SelectedTurnTaker == null)
                {
                    yield break;
                }
                done.Add(decision.SelectedTurnTaker);
                yield return actionWithTurnTaker(decision.SelectedTurnTaker);
            }
        }

        protected IEnumerator SelectCardsFromLocationAndMoveThem(HeroTurnTakerController decisionMaker, Location source, int? minNumberOfCards, int maxNumberOfCards, LinqCardCriteria criteria, IEnumerable<MoveCardDestination> destinations, bool isPutIntoPlay = false, bool playIfMovingToPlayArea = true, bool shuffleSourceAfterwards = false, bool optional = false, List<SelectCardDecision> storedResults = null, List<MoveCardAction> storedResultsMove = null, bool allowAutoDecide = false, bool flipFaceDown = false, bool showOutput = false)
        {
            Location destination = destinations.First().Location;
            for (int i = 0; i < maxNumberOfCards; i++)
            {
                var decision = GameController.SelectCardNow(decisionMaker, SelectionType.MoveCard, source.Cards.Where(criteria.Criteria), optional || i >= (minNumberOfCards ?? maxNumberOfCards));
                storedResults?.Add(decision);
                if (decision.SelectedCard == null)
                {
                    break;
                }
                if (destination.IsPlayArea && playIfMovingToPlayArea)
                {
                    yield return GameController.PlayCard(TurnTakerController, decision.SelectedCard, isPutIntoPlay, null, destination, GetCardSource());
                }
                else
                {
                    var move = new MoveCardAction(GetCardSource(), decision.SelectedCard, destination);
                    storedResultsMove?.Add(move);
                    yield return GameController.DoAction(move);
                }
            }
            if (shuffleSourceAfterwards)
            {
                yield return ShuffleLocation(source);
            }
        }

        protected IEnumerator SelectCardFromLocationAndMoveIt(HeroTurnTakerController decisionMaker, Location source, LinqCardCriteria criteria, Location destination)
        {
            return SelectCardsFromLocationAndMoveThem(decisionMaker, source, 1, 1, criteria, new[] { new MoveCardDestination(destination) }, true);
        }

        protected IEnumerator SelectCardThisCardWillMoveNextTo(LinqCardCriteria criteria, List<MoveCardDestination> storedResults, bool isPutIntoPlay, List<IDecision> decisionSources)
        {
            var decision = GameController.SelectCardNow(DecisionMaker, SelectionType.MoveCardNextToCard, FindCardsWhere(c => c.IsInPlay && criteria.Criteria(c)), false);
            decisionSources?.Add(decision);
            if (decision.SelectedCard != null)
            {
                storedResults.Add(new MoveCardDestination(decision.SelectedCard.NextToLocation));
            }
            yield break;
        }

        // Moves the top cards of the location to its owner's revealed cards.
        protected IEnumerator RevealCards(Location location, int numberOfCards, List<Card> revealedCards)
        {
            // Stops early once the location is empty; for a deck, the engine shuffles the trash
            // into it and goes on revealing.
            for (int i = 0; i < numberOfCards && location.TopCard != null; i++)
            {
                Card card = location.TopCard;
                revealedCards.Add(card);
                yield return GameController.DoAction(new MoveCardAction(GetCardSource(), card, location.OwnerTurnTaker.Revealed));
            }
        }

        protected IEnumerator CleanupCardsAtLocations(List<Location> locations, Location destination, bool toBottom = false, bool showMessage = true, bool isDiscard = false, bool shuffleAfterwards = false, bool flipFaceDown = false, bool isReturnedToOriginalLocation = true)
        {
            foreach (Card card in locations.SelectMany(l => l.Cards).ToList())
            {
                yield return MoveCard(card, destination, toBottom, false, false, false, isDiscard);
            }
            if (shuffleAfterwards)
            {
                yield return ShuffleLocation(destination);
            }
        }

        // Reveals numberOfCards cards; those that match are discarded (put into play or played,
        // when asked), the others go back on top (or at the bottom).
        protected IEnumerator RevealCards_MoveMatching_ReturnNonMatchingCards(Location deck, bool putMatchingIntoPlay, bool playMatchingCards, bool showMessage, LinqCardCriteria criteria, int? numberOfMatches, int? numberOfCards, bool shuffleAfterwards, bool returnToBottom, RevealedCardDisplay display, bool flipFaceDown, bool optional)
        {
            var revealed = new List<Card>();
            yield return RevealCards(deck, numberOfCards ?? 1, revealed);
            if (display == RevealedCardDisplay.Message && revealed.Any())
            {
                yield return SendMessage(Card.Title + " reveals " + revealed.Select(c => c.Title).ToCommaList() + ".", Priority.Medium);
            }
            foreach (Card card in revealed)
            {
                if (criteria != null && criteria.Criteria(card) && (putMatchingIntoPlay || playMatchingCards))
                {
                    yield return PlayCard(card, putMatchingIntoPlay);
                }
                else
                {
                    yield return MoveCard(card, criteria != null && criteria.Criteria(card) ? card.Owner.Trash : deck, returnToBottom, isDiscard: criteria != null && criteria.Criteria(card));
                }
            }
        }

        // Reveals cards until numberOfMatches of them match, puts those into play (or plays
        // them), and discards the rest.
        protected IEnumerator RevealCards_PutSomeIntoPlay_DiscardRemaining(Location deck, HeroTurnTakerController decisionMaker, LinqCardCriteria criteria, bool isPutIntoPlay, List<Card> storedResultsPlay, List<Card> storedResultsDiscard, List<Card> revealedCards, bool shuffleAfterwards, int numberOfMatches)
        {
            var revealed = new List<Card>();
            while (revealed.Count(criteria.Criteria) < numberOfMatches && deck.TopCard != null)
            {
                yield return RevealCards(deck, 1, revealed);
            }
            revealedCards?.AddRange(revealed);
            foreach (Card card in revealed.Where(criteria.Criteria))
            {
                storedResultsPlay?.Add(card);
                yield return PlayCard(card, isPutIntoPlay);
            }
            foreach (Card card in revealed.Where(c => !criteria.Criteria(c)))
            {
                storedResultsDiscard?.Add(card);
                yield return GameController.DoAction(new DiscardCardAction(GetCardSource(), card));
            }
            if (shuffleAfterwards)
            {
                yield return ShuffleLocation(deck);
            }
        }

        // Offers the hero character cards of the deck lists in the box whose identifier (or promo
        // identifier) the criteria lets through.
        protected IEnumerator SelectFromBox(HeroTurnTakerController decisionMaker, Func<string, bool> identifierCriteria, SelectionType selectionType, List<SelectFromBoxDecision> storedResults, bool optional)
        {
            var choices = DeckDefinition.Box.Select(id => new DeckDefinition(id)).Where(d => d.Kind == "hero")
                .SelectMany(d => d.CardDefinitions.Concat(d.PromoCardDefinitions).Where(cd => cd.IsCharacter).Select(cd => new KeyValuePair<string, string>(d.Identifier, cd.PromoIdentifier ?? cd.Identifier)))
                .Where(choice => identifierCriteria(choice.Value)).ToList();
            storedResults.Add(GameController.Decide(new SelectFromBoxDecision { DecisionMaker = decisionMaker, SelectionType = selectionType, Choices = choices }));
            yield break;
        }

        #endregion
    }
}
