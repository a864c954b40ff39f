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
	public class FoundWantingCardController : CardController
	{
		public FoundWantingCardController(Card card, TurnTakerController turnTakerController) : base(card, turnTakerController)
		{
		}

		public override IEnumerator DeterminePlayLocation(List<MoveCardDestination> storedResults, bool isPutIntoPlay, List<IDecision> decisionSources, Location overridePlayArea = null, LinqTurnTakerCriteria additionalTurnTakerCriteria = null)
		{
			//When this card enters play, it is put into play next to a villain target that does not have a trial.
			IEnumerator determineLocation = SelectCardThisCardWillMoveNextTo(new LinqCardCriteria((Card c) => c.IsVillain && c.IsTarget && c.NextToLocation.Cards.Where((Card nc) => nc.IsTrial).Count() == 0, "villain targets with without trials", false), storedResults, isPutIntoPlay, decisionSources);

			if (base.UseUnityCoroutines)
			{
				yield return this.GameController.StartCoroutine(determineLocation);
			}
			else
			{
				this.GameController.ExhaustCoroutine(determineLocation);
				yield return null;
			}
		}

		public override void AddTriggers()
		{
			//When the target this card is attatched to leaves play, destroy this card.
			AddTrigger<TargetLeavesPlayAction>((TargetLeavesPlayAction tlp) => tlp.TargetLeavingPlay == GetCardThisCardIsNextTo(),
				(TargetLeavesPlayAction tlp) => DestroyCard(this.Card),
				TriggerType.DestroyCard,
				TriggerTiming.After);
			//When this card is destroyed, play the top card of the environment deck.
			AddWhenDestroyedTrigger((DestroyCardAction dc) => PlayTopCardOfDeck(this.FindEnvironment(), false, 1, false, null, null, null, false, null, false, false, true), TriggerType.PlayCard);
		}
	}
}
