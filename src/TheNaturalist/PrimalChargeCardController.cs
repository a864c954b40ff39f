/*
 * Plays a one-shot card whose effect depends on the character's active forms, checked in the order
 * Gazelle, Rhinoceros, Crocodile. Every active form is offered through ShouldActivateEffect, so
 * several can resolve in one play: draw 4 cards, deal 2 melee to one target, and deal 3 melee to
 * one target. When no form is active, the player gets a message instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Handelabra.Sentinels.Engine.Controller;
using Handelabra.Sentinels.Engine.Model;

namespace Handelabra.Sentinels.Engine.Controller.TheNaturalist
{
	public class PrimalChargeCardController : NaturalistCardController
	{
		public PrimalChargeCardController(Card card, TurnTakerController turnTakerController)
			: base(card, turnTakerController)
		{
		}

		public override IEnumerator Play()
		{
			// Marks that at least one form was offered, whatever the answer, so declining every
			// offer still shows no message.
			bool formAvailable = false;

			if (IsGazelle)
			{
				formAvailable = true;
				List<bool> storedResults = new List<bool>();
				IEnumerator coroutine = base.ShouldActivateEffect(GAZELLE, storedResults);
				if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
				else { GameController.ExhaustCoroutine(coroutine); }

				if (IsTrue(storedResults))
				{
					Func<bool> extraCondition = delegate { return !IsGazelle; };
					// The delegate re-reads IsGazelle when it is evaluated, giving the draw a live
					// form check instead of the result captured above.
					coroutine = base.DrawCards(base.DecisionMaker, 4, false, false, null, true, extraCondition);

					if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
					else { GameController.ExhaustCoroutine(coroutine); }
				}
			}

			if (IsRhinoceros)
			{
				formAvailable = true;
				List<bool> storedResults = new List<bool>();
				IEnumerator coroutine = base.ShouldActivateEffect(RHINOCEROS, storedResults);
				if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
				else { GameController.ExhaustCoroutine(coroutine); }

				if (IsTrue(storedResults))
				{
					// The damage is not optional once the form is accepted; the player only
					// chooses which target takes it.
					coroutine = SelectTargetAndDealDamage(CharacterCard, 2, DamageType.Melee, optional: false);
					if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
					else { GameController.ExhaustCoroutine(coroutine); }
				}
			}

			if (IsCrocodile)
			{
				formAvailable = true;
				List<bool> storedResults = new List<bool>();
				IEnumerator coroutine = base.ShouldActivateEffect(CROCODILE, storedResults);
				if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
				else { GameController.ExhaustCoroutine(coroutine); }

				if (IsTrue(storedResults))
				{
					coroutine = SelectTargetAndDealDamage(CharacterCard, 3, DamageType.Melee, optional: false);
					if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
					else { GameController.ExhaustCoroutine(coroutine); }
				}
			}

			if (!formAvailable)
			{
				IEnumerator coroutine = SendMessage(TurnTaker.Name + " cannot currently activate any form effects.", Priority.High, null, true);
				if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
				else { GameController.ExhaustCoroutine(coroutine); }
			}
		}
	}
}
