using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Handelabra;
using Handelabra.Sentinels.Engine.Model;
using Handelabra.Sentinels.Engine.Controller;

namespace Handelabra.Sentinels.Engine.Controller.TheCelestialTribunal
{
	public class RepresentativeOfEarthCardController : CardController
	{
        public RepresentativeOfEarthCardController(Card card, TurnTakerController turnTakerController) : base(card, turnTakerController)
		{
		}

        public override IEnumerator Play()
        {
            //When this card enters play, select a hero character you are not playing as. Search your box for that just and put it into play next to this card.
            //(Entering play as this hero is considered your next turn. Only after they leave play will the villain take their next turn)
            
            //Get list of taken heroes
            Func<string, bool> predicate = delegate (string s)
            {
                if (base.FindCardsWhere(c => c.PromoIdentifierOrIdentifier == s).Count() > 0)
                {
                    return false;
                }
                return true;
            };

            List<SelectFromBoxDecision> storedResults = new List<SelectFromBoxDecision>();
            IEnumerator selectHero = base.SelectFromBox(this.DecisionMaker, predicate, SelectionType.HeroCharacterCard, storedResults, false);
            if (base.UseUnityCoroutines)
            {
                yield return this.GameController.StartCoroutine(selectHero);
            }
            else
            {
                this.GameController.ExhaustCoroutine(selectHero);
                yield return null;
            }

            CardController heroController = null;
            SelectFromBoxDecision selection = storedResults.FirstOrDefault();
            // A declined or incomplete selection leaves heroController null, and nothing is put
            // into play.
            if (selection != null && selection.SelectedIdentifier != null && selection.SelectedTurnTakerIdentifier != null)
            {
                //Put hero character card into play
                TurnTakerController environmentController = base.TurnTakerController;

                //Make a Card
                DeckDefinition deckDefinition = new DeckDefinition(selection.SelectedTurnTakerIdentifier);
                // The selected identifier is tried first as a regular card identifier, then as a
                // promo identifier.
                CardDefinition match = deckDefinition.CardDefinitions.Where((CardDefinition cd) => cd.Identifier == selection.SelectedIdentifier).FirstOrDefault();
                if (match == null)
                {
                    match = deckDefinition.PromoCardDefinitions.Where((CardDefinition cd) => cd.PromoIdentifier == selection.SelectedIdentifier).FirstOrDefault();
                }
                if (match != null)
                {
                    // The new card belongs to the environment turn taker and is parked off to the
                    // side until PlayCard moves it next to this card.
                    Card heroCard = new Card(match, environmentController.TurnTaker, 0, false);
                    environmentController.TurnTaker.OffToTheSide.AddCard(heroCard, false, 0);
                    heroController = CardControllerFactory.CreateInstance(heroCard, environmentController, selection.SelectedTurnTakerIdentifier);
                    environmentController.AddCardController(heroController);
                    List<string> list = new List<string>();
                    list.Add(selection.SelectedTurnTakerIdentifier);
                    list.Add(selection.SelectedIdentifier);
                    // The journal entry records the chosen deck and card identifiers under
                    // OverrideTurnTaker for the new card.
                    this.GameController.AddCardPropertyJournalEntry(heroCard, "OverrideTurnTaker", list);

                    // A non-normal SkyScraper form also gets the normal character card created and
                    // controlled alongside it, with the same 10 maximum HP.
                    if (heroCard.PromoIdentifierOrIdentifier.Contains("ExtremistSkyScraper") && !heroCard.Identifier.Contains("Normal"))
                    {
                        //For SkyScraper need to also cause the damage modifier!!
                        Card persistent = new Card(deckDefinition.PromoCardDefinitions.Where((CardDefinition cd) => cd.PromoIdentifier == "ExtremistSkyScraperNormalCharacter").FirstOrDefault(), environmentController.TurnTaker, 0, false);
                        environmentController.TurnTaker.OffToTheSide.AddCard(persistent, false, 0);
                        CardController skyScraper = CardControllerFactory.CreateInstance(persistent, environmentController, "SkyScraper");
                        environmentController.AddCardController(skyScraper);
                        List<string> persistentJournals = new List<string>();
                        persistentJournals.Add("SkyScraper");
                        persistentJournals.Add("ExtremistSkyScraperNormalCharacter");
                        this.GameController.AddCardPropertyJournalEntry(persistent, "OverrideTurnTaker", persistentJournals);
                        skyScraper.Card.SetMaximumHP(10, true);
                    }
                }
            }

            if (heroController != null)
            {
                // The guest hero always starts at 10 maximum HP, whatever its printed value.
                heroController.Card.SetMaximumHP(10, true);
                // The hero is played into this card's next-to location; the leaves-play trigger
                // below watches the top card there.
                IEnumerator coroutine = base.PlayCard(heroController.Card, true, null, false, Card.NextToLocation);
                if (base.UseUnityCoroutines)
                {
                    yield return this.GameController.StartCoroutine(coroutine);
                }
                else
                {
                    this.GameController.ExhaustCoroutine(coroutine);
                    yield return null;
                }
            }
            yield break;
        }

        private IEnumerator BackInTheBoxResponse(GameAction ga)
        {
            // Only the top card next to this one is treated as the guest hero; with none, as after a
            // declined selection, there is nothing to move.
            Card nextTo = Card.NextToLocation.TopCard;
            if (nextTo == null)
            {
                yield break;
            }
            TurnTakerController env = base.TurnTakerController;
            IEnumerator e = MoveCard(nextTo, env.TurnTaker.OutOfGame, showMessage: false, cardSource: null);
            if (base.UseUnityCoroutines)
            {
                yield return this.GameController.StartCoroutine(e);
            }
            else
            {
                this.GameController.ExhaustCoroutine(e);
                yield return null;
            }
            List<Card> cardsToRemove = new List<Card>();
            cardsToRemove.Add(nextTo);
            //In the case of SkyScraper, also move the persistent card
            if (nextTo.PromoIdentifierOrIdentifier.Contains("ExtremistSkyScraper"))
            {
                // Takes the first SkyScraper card of this turn taker not already out of game,
                // which is the extra normal card made in Play.
                Card sizeCard = TurnTaker.GetCardsWhere((Card c) => c.PromoIdentifierOrIdentifier.Contains("ExtremistSkyScraper") && !c.IsOutOfGame).FirstOrDefault();
                if (sizeCard != null)
                {
                    e = MoveCard(sizeCard, env.TurnTaker.OutOfGame, showMessage: false, cardSource: null);
                    if (base.UseUnityCoroutines)
                    {
                        yield return this.GameController.StartCoroutine(e);
                    }
                    else
                    {
                        this.GameController.ExhaustCoroutine(e);
                        yield return null;
                    }
                    cardsToRemove.Add(sizeCard);
                }
            }

            //Remove from environment
            foreach (Card rem in cardsToRemove)
            {
                env.RemoveCardController(base.FindCardController(rem));
                env.TurnTaker.OutOfGame.RemoveCard(rem);
            }
        }

        public override void AddTriggers()
        {
            //"Back In The Box": While this card is next to a hero character card, that character card cannot be put out of play.
            //If a card would be put out of play by other means, instead move that card out of the game.
            AddBeforeLeavesPlayAction(BackInTheBoxResponse, TriggerType.RemoveFromGame);

            //"Proudest Achievement": When a hero character card that is next to this card is defeated, the environment wins the game.

            //Hook onto what to do when the card next to this gets removed, either by defeat or normal means.
            //(Back in the box causes the card to go to OOG, onto which the below messages can't be called so situation where you veer down this path is DESIRABLE)
            AddTrigger<TargetLeavesPlayAction>((TargetLeavesPlayAction tlp) => tlp.TargetLeavingPlay == Card.NextToLocation.TopCard,
                (TargetLeavesPlayAction tlp) => GameOver(EndingResult.EnvironmentDefeat, "The Earth is sentenced to destruction."),
                TriggerType.GameOver,
                TriggerTiming.After);

            base.AddTriggers();
        }
    }
}
