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
	public class CelestialAdjudicatorCardController : CardController
	{
		public CelestialAdjudicatorCardController(Card card, TurnTakerController turnTakerController) : base(card, turnTakerController)
		{
			// Shows the targets that already have a trial beside them, using the same next-to test
			// as the other court cards.
			SpecialStringMaker.ShowListOfCards(new LinqCardCriteria((Card c) => c.NextToLocation.Cards.Where((Card nc) => nc.IsTrial).Count() > 0, "targets next to trials", false));
		}

		public override void AddTriggers()
		{
			//Reduce damage dealt to environment targets by 1.
			AddReduceDamageTrigger((Card c) => c.IsEnvironment, 1);
			//At the start of the environment turn, reveal cards from the environment deck, put a trial into play and discard the rest.
			AddStartOfTurnTrigger((TurnTaker tt) => tt.IsEnvironment, StartOfTurnResponse, TriggerType.PutIntoPlay);
		}

		private IEnumerator StartOfTurnResponse(PhaseChangeAction p)
		{
			// Reveals until one trial is found, puts that single trial into play and discards the
			// other revealed cards.
			IEnumerator discardAndPutStuff = RevealCards_PutSomeIntoPlay_DiscardRemaining(this.TurnTaker.Deck, null, new LinqCardCriteria(card => card.IsTrial, "trial"), true, null, null, null, false, 1);

			if (base.UseUnityCoroutines)
			{
				yield return this.GameController.StartCoroutine(discardAndPutStuff);
			}
			else
			{
				this.GameController.ExhaustCoroutine(discardAndPutStuff);
				yield return null;
			}
		}
	}
}
