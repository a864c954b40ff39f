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
	public class CelestialExecutionerCardController : CardController
	{
		public CelestialExecutionerCardController(Card card, TurnTakerController turnTakerController) : base(card, turnTakerController)
		{
			// Lists every card with at least one trial in its next-to location, the same test the
			// start-of-turn damage uses.
			SpecialStringMaker.ShowListOfCards(new LinqCardCriteria((Card c) => c.NextToLocation.Cards.Where((Card nc) => nc.IsTrial).Count() > 0, "targets next to trials", false));
		}

		public override void AddTriggers()
		{
			//At the start of the environment turn, this card deals each target next to a trial card 3 energy damage. If no damage is dealt in this way, reveal cards from the environment deck, put a trial onto the battlefield, and discard the rest.
			AddStartOfTurnTrigger((TurnTaker tt) => tt.IsEnvironment, StartOfTurnResponse, new TriggerType[] { TriggerType.DealDamage, TriggerType.PutIntoPlay });
		}

		private IEnumerator StartOfTurnResponse(PhaseChangeAction p)
		{
			List<DealDamageAction> storedDamage = new List<DealDamageAction>();
			// storedDamage collects the damage actions so the check below can tell whether any
			// damage landed; a 0 after reduction or no matching targets both count as none.
			IEnumerator dealDamage = DealDamage(this.Card, (Card c) => c.NextToLocation.Cards.Where((Card nc) => nc.IsTrial).Count() > 0, 3, DamageType.Energy, storedDamage:storedDamage);
			if (base.UseUnityCoroutines)
			{
				yield return this.GameController.StartCoroutine(dealDamage);
			}
			else
			{
				// Without Unity the coroutine is run to completion here, so the damage is resolved
				// before the check below reads storedDamage.
				this.GameController.ExhaustCoroutine(dealDamage);
				yield return null;
			}

			// Only when nothing was dealt does a trial get revealed into play, so a board without
			// trialed targets always gains one.
			if (!DidDealDamage(storedDamage))
			{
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
}
