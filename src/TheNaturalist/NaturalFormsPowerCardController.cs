/*
 * Resolves a power that applies every form effect the character currently has, in the fixed order
 * Gazelle, Rhinoceros, Crocodile. Each active form is offered through ShouldActivateEffect. On a
 * yes, Gazelle lets a chosen hero draw 2, Rhinoceros regains 2 HP on the character card, and
 * Crocodile deals toxic damage to selected targets. If no form is active, a high-priority message
 * says so instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Handelabra.Sentinels.Engine.Controller;
using Handelabra.Sentinels.Engine.Model;

namespace Handelabra.Sentinels.Engine.Controller.TheNaturalist
{
	public class NaturalFormsPowerCardController : NaturalistCardController
	{
		public NaturalFormsPowerCardController(Card card, TurnTakerController turnTakerController)
			: base(card, turnTakerController)
		{
		}

		public override IEnumerator UsePower(int index = 0)
		{
			// Set as soon as a form is active, even if the player then declines it, so the message
			// appears only when none of the three forms applies.
			bool activatable = false;
			if (IsGazelle)
			{
				activatable = true;
				List<bool> storedResults = new List<bool>();
				IEnumerator coroutine = base.ShouldActivateEffect(GAZELLE, storedResults);
				if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
				else { GameController.ExhaustCoroutine(coroutine); }

				if (IsTrue(storedResults))
				{
					// The delegate reads IsGazelle each time it is invoked, so the draw gets a
					// fresh check of the form rather than the value seen above.
					Func<bool> extraCondition = delegate { return !IsGazelle; };

					coroutine = base.SelectHeroToDrawCards(DecisionMaker, 2, additionalConditions: extraCondition);
					if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
					else { base.GameController.ExhaustCoroutine(coroutine); }
				}
			}

			if (IsRhinoceros)
			{
				activatable = true;
				List<bool> storedResults = new List<bool>();
				IEnumerator coroutine = base.ShouldActivateEffect(RHINOCEROS, storedResults);
				if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
				else { GameController.ExhaustCoroutine(coroutine); }

				if (IsTrue(storedResults))
				{
					coroutine = GainHP(CharacterCard, 2);
					if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
					else { GameController.ExhaustCoroutine(coroutine); }
				}
			}

			if (IsCrocodile)
			{
				activatable = true;
				List<bool> storedResults = new List<bool>();
				IEnumerator coroutine = base.ShouldActivateEffect(CROCODILE, storedResults);
				if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
				else { GameController.ExhaustCoroutine(coroutine); }

				// Built before the answer is checked but used only when the player agrees. Like
				// the Gazelle delegate, it re-reads the form when invoked.
				Func<bool> extraCondition = delegate { return !IsCrocodile; };

				if (IsTrue(storedResults))
				{
					coroutine = SelectTargetsAndDealDamage(CharacterCard, 1, DamageType.Toxic, 2,
						optional: false, numberOfTargets: 0, additionalCriteria: null, ignoreBattleZone: false,
						dynamicTargets: null, storedResultsDecisions: null, storedResultsAction: null,
						selectTargetsDecisions: null, selectTargetsDecisionsAction: null, requiredDecisions: false,
						specialStringMaker: null, additionalConditions: extraCondition);
					if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
					else { GameController.ExhaustCoroutine(coroutine); }
				}
			}

			if (!activatable)
			{
				IEnumerator coroutine = SendMessage(TurnTaker.Name + " cannot currently activate any form effects.", Priority.High, null, true);
				if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
				else { GameController.ExhaustCoroutine(coroutine); }
			}

			yield break;
		}
	}
}
