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
	public class TheCelestialChamberCardController : CardController
	{
		public TheCelestialChamberCardController(Card card, TurnTakerController turnTakerController) : base(card, turnTakerController)
		{
		}

		public override void AddTriggers()
        {
			//At the start of the environment turn, if the Tribunal A.I is in the trash, put it into play.
			AddStartOfTurnTrigger((TurnTaker tt) => tt.IsEnvironment, StartOfTurnResponse, TriggerType.PutIntoPlay);
			//At the end of the environment turn, if there is no trial in play, the top card of the environment deck is played.
			AddEndOfTurnTrigger((TurnTaker tt) => tt.IsEnvironment, EndOfTurnResponse, TriggerType.PlayCard);
		}

		private IEnumerator StartOfTurnResponse(PhaseChangeAction p)
		{
			// Checks first so the selection prompt appears only when a Tribunal A.I. card is
			// actually in the trash.
			if (base.FindCardsWhere(c => c.IsEnvironment && c.IsInTrash && c.IsTribunalAI).Count() > 0)
			{
				//Move tribunal AI from trash to play area
				IEnumerator moveCoroutine = SelectCardFromLocationAndMoveIt(this.DecisionMaker, base.TurnTaker.Trash, new LinqCardCriteria((Card c) => c.IsTribunalAI, "tribunal a.i."), TurnTaker.PlayArea);
                if (base.UseUnityCoroutines)
                {
                    yield return this.GameController.StartCoroutine(moveCoroutine);
                }
                else
                {
                    this.GameController.ExhaustCoroutine(moveCoroutine);
                    yield return null;
                }
			}
		}

		private IEnumerator EndOfTurnResponse(PhaseChangeAction p)
		{
		    // Counts only environment trials in play; any one of them suppresses the extra play at
		    // end of turn.
		    if (base.FindCardsWhere(c => c.IsEnvironment && c.IsInPlay && c.IsTrial).Count() == 0)
			{
				//Play the top card of the environment deck
				IEnumerator playCoroutine = base.PlayTopCardOfDeck(this.FindEnvironment(), false, 1, false, null, null, null, false, null, false, false, false);
				if (base.UseUnityCoroutines)
                {
                    yield return this.GameController.StartCoroutine(playCoroutine);
                }
                else
                {
                    this.GameController.ExhaustCoroutine(playCoroutine);
                    yield return null;
                }
			}
		}
	}
}
