using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using Handelabra.Sentinels.Engine.Controller;
using Handelabra.Sentinels.Engine.Model;
using System.Collections;

namespace Handelabra.Sentinels.Engine.Controller.TheNaturalist
{
	/// <summary>
	/// Prevents single-point hits to the hero and lets any Rhinoceros holder heal at the start of
	/// its turn.
	/// </summary>
	public class ResilientHideCardController : NaturalistCardController
	{
		public ResilientHideCardController(Card card, TurnTakerController turnTakerController) : base(card, turnTakerController)
		{

		}

		public override void AddTriggers()
		{
			// Only damage of exactly 1 is prevented; 2 or more gets through untouched.
			AddPreventDamageTrigger(dd => dd.Target == CharacterCard && dd.Amount == 1);

			//At the start of a turn, if that turn taker has the Rhinoceros form active, they may regain 1HP.
			AddStartOfTurnTrigger(tt => ActivateFormOngoing(RHINOCEROS, tt), MaybeGainHPResponse, TriggerType.GainHP);
		}

		private IEnumerator MaybeGainHPResponse(PhaseChangeAction p)
		{
			List<bool> storedResults = new List<bool>();
			IEnumerator coroutine = base.ShouldActivateEffect(RHINOCEROS, storedResults);
			if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
			else { GameController.ExhaustCoroutine(coroutine); }

			if (storedResults.Count() > 0 && storedResults.First())
			{
				//Find out what kind of TT we're dealing with.
				TurnTaker tt = p.ToPhase.TurnTaker;
				if (tt.IsHero)
				{
					//Heroes regain HP on their character cards.
					coroutine = base.GainHP(base.DecisionMaker, card => tt.CharacterCards.Contains(card), 1);
					if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
					else { GameController.ExhaustCoroutine(coroutine); }
				}
				else
				{
					//Others regain HP on their cards in play that have the form.
					TurnTakerController tc = FindTurnTakerController(tt);
					IEnumerable<Card> formCards = tc.FindCardsWhere(card => card.IsInPlay && CanActivateEffect(card, RHINOCEROS));
					// Skips healing when no card in play holds the form, so no selection is
					// offered.
					if (formCards.Count() > 0)
					{
						coroutine = base.GainHP(DecisionMaker, card => formCards.Contains(card), 1);
						if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
						else { GameController.ExhaustCoroutine(coroutine); }
					}
				}
			}
		}

		public override bool CanOrderAffectOutcome(GameAction action)
        {
            // Prevention looks at the final amount, so the order against other damage modifiers on
            // the hero can decide the outcome.
            return action is DealDamageAction && (action as DealDamageAction).Target == CharacterCard;
        }

	}
}
