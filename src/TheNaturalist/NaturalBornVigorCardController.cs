/*
 * Gives its owner an extra power use and heals them at the start of their turn. Play grants one
 * additional UsePower action at once, and AddTriggers keeps granting one each turn. A
 * start-of-turn trigger fires only while the character card is below maximum HP. It offers 4 HP
 * and destroys the card once all 4 are regained.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.Sentinels.Engine.Controller;
using Handelabra.Sentinels.Engine.Model;

namespace Handelabra.Sentinels.Engine.Controller.TheNaturalist
{
	public class NaturalBornVigorCardController : CardController
	{
		public NaturalBornVigorCardController(Card card, TurnTakerController turnTakerController)
			: base(card, turnTakerController)
		{
		}

		public override IEnumerator Play()
		{
			// Each coroutine is either yielded to Unity or exhausted synchronously, depending on
			// UseUnityCoroutines, so the step finishes before the next line runs either way.
			IEnumerator coroutine = AddAdditionalPhaseActionPlay(Phase.UsePower, 1);
			if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
			else { GameController.ExhaustCoroutine(coroutine); }
			yield break;
		}

		public override void AddTriggers()
		{
			//You may use an additional power during your turn.
			AddAdditionalPhaseActionTrigger(tt => TurnTaker == tt, Phase.UsePower, 1);
			//At the start of your turn, you may regain 4HP. If you regain the full amount, destroy this card.
			AddStartOfTurnTrigger(tt => (TurnTaker == tt && CharacterCard.HitPoints < CharacterCard.MaximumHitPoints),
				RegainAndDestroyResponse,
				new[] { TriggerType.GainHP, TriggerType.DestroyCard });
		}

		private IEnumerator RegainAndDestroyResponse(PhaseChangeAction p)
		{
			List<YesNoDecision> storedResults = new List<YesNoDecision>();
			IEnumerator coroutine;
			coroutine = base.MakeYesNoAmountDecision(DecisionMaker, SelectionType.GainHP, 4, storedResults: storedResults);
			if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
			else { base.GameController.ExhaustCoroutine(coroutine); }

			if (DidPlayerAnswerYes(storedResults))
			{
				// HP is read before healing so the real gain can be measured. At 20 of 22 HP only
				// 2 is regained, the difference is 2, and the card stays in play.
				int previousHP = CharacterCard.HitPoints.Value;

				coroutine = base.GainHP(CharacterCard, 4);
				if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); } 
				else { GameController.ExhaustCoroutine(coroutine); }

				//Only destroy this card if the full 4HP was regained.
				if (CharacterCard.HitPoints.Value - previousHP >= 4)
				{
					coroutine = base.DestroyCard(base.Card);
					if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); } 
					else { GameController.ExhaustCoroutine(coroutine); }
				}
			}
		}
	}
}
