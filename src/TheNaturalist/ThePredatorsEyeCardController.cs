/*
 * Marks one target in play for extra damage and, with the Crocodile form, trades card draw against
 * damage. Play first has the player pick a target and adds a +1 damage status effect on it. That
 * effect ends at the start of the owner's next turn or when the target leaves play. Then, if the
 * form is active and accepted, a draw of 2 is made and the character deals 3 minus the cards drawn
 * as melee damage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Handelabra.Sentinels.Engine.Controller;
using Handelabra.Sentinels.Engine.Model;

namespace Handelabra.Sentinels.Engine.Controller.TheNaturalist
{
	public class ThePredatorsEyeCardController : NaturalistCardController
	{
		public ThePredatorsEyeCardController(Card card, TurnTakerController turnTakerController)
			: base(card, turnTakerController)
		{
		}

		public override IEnumerator Play()
		{
			List<SelectCardDecision> storedResults = new List<SelectCardDecision>();
			IEnumerator coroutine = base.GameController.SelectCard(DecisionMaker,
				SelectionType.SelectTargetNoDamage, new LinqCardCriteria(c => c.IsInPlayAndHasGameText && c.IsTarget, "targets", false),
				storedResults, false);
			if (UseUnityCoroutines) { yield return base.GameController.StartCoroutine(coroutine); }
			else { base.GameController.ExhaustCoroutine(coroutine); }
			Card selected = GetSelectedCard(storedResults);

			// Skips the status effect when no card came back from the selection, since the effect
			// needs a specific card.
			if (selected != null)
			{
				//Damage dealt to the selected target is increased by 1 until the start of your next turn.
				IncreaseDamageStatusEffect increaseStatus = new IncreaseDamageStatusEffect(1);
				increaseStatus.TargetCriteria.IsSpecificCard = selected;
				increaseStatus.UntilStartOfNextTurn(TurnTaker);
				increaseStatus.UntilCardLeavesPlay(selected);
				coroutine = AddStatusEffect(increaseStatus, true);
				if (UseUnityCoroutines) { yield return base.GameController.StartCoroutine(coroutine); }
				else { base.GameController.ExhaustCoroutine(coroutine); }
			}

			if (IsCrocodile)
			{
				List<bool> storedResultsBool = new List<bool>();
				coroutine = base.ShouldActivateEffect(CROCODILE, storedResultsBool);
				if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
				else { GameController.ExhaustCoroutine(coroutine); }

				if (IsTrue(storedResultsBool))
				{
					Func<bool> extraCondition = delegate { return !IsCrocodile; };

					List<DrawCardAction> storedResultsDraw = new List<DrawCardAction>();
					coroutine = base.DrawCards(DecisionMaker, 2, false, true,
						storedResultsDraw, false, extraCondition);
					if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
					else { GameController.ExhaustCoroutine(coroutine); }

					// The form is checked again after drawing, so the damage follows only while
					// the form still holds.
					if (IsCrocodile)
					{
						// Damage is 3 minus the cards drawn: 0 drawn gives 3, 1 gives 2, and 2
						// gives 1.
						int numCardsDrawn = GetNumberOfCardsDrawn(storedResultsDraw);

						//Deal 3-n melee damage to a target.
						coroutine = SelectTargetAndDealDamage(CharacterCard, 3 - numCardsDrawn, DamageType.Melee, optional: false);
						if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
						else { GameController.ExhaustCoroutine(coroutine); }
					}
				}
			}
		}
	}
}
