/*
 * Decides whether a form effect is available to a turn taker or a card, and asks the decision
 * maker whether to use it. Availability is recomputed on every query from the cards in play and
 * the game's ActivateEffectStatusEffects, so it follows form cards entering or leaving play and
 * status effects starting or ending.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.Sentinels.Engine.Controller;
using Handelabra.Sentinels.Engine.Model;

namespace Handelabra.Sentinels.Engine.Controller.TheNaturalist
{
	/// <summary>
	/// The form rules the deck's cards share. A turn taker can activate a form's effects while it
	/// has that form's card in play, or while an ActivateEffectStatusEffect gives it the effect; a
	/// card only through such a status effect.
	/// </summary>
	public class NaturalistCardController : CardController
	{
		public const string GAZELLE = "Gazelle";
		public const string RHINOCEROS = "Rhinoceros";
		public const string CROCODILE = "Crocodile";

		/// <summary>
		/// A name missing from this map makes the turn-taker overload of CanActivateEffect throw
		/// KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<string, string> FormCardIdentifiers = new Dictionary<string, string>
		{
			{ GAZELLE, "TheNimbleGazelle" },
			{ RHINOCEROS, "TheFormidableRhinoceros" },
			{ CROCODILE, "TheCunningCrocodile" }
		};

		public NaturalistCardController(Card card, TurnTakerController turnTakerController)
			: base(card, turnTakerController)
		{
		}

		/// <summary>
		/// These pass TurnTaker, so they take the turn-taker path; a status effect given only to a
		/// card never sets them.
		/// </summary>
		protected bool IsGazelle { get { return ActivateFormOngoing(GAZELLE, TurnTaker); } }
		protected bool IsRhinoceros { get { return ActivateFormOngoing(RHINOCEROS, TurnTaker); } }
		protected bool IsCrocodile { get { return ActivateFormOngoing(CROCODILE, TurnTaker); } }

		private IEnumerable<ActivateEffectStatusEffect> ActiveEffects(string effect)
		{
			return GameController.StatusEffects.OfType<ActivateEffectStatusEffect>().Where(se => se.EffectName == effect);
		}

		protected bool CanActivateEffect(TurnTakerController turnTakerController, string effect)
		{
			TurnTaker turnTaker = turnTakerController.TurnTaker;
			return turnTaker.HasCardsWhere(c => c.Identifier == FormCardIdentifiers[effect] && c.IsInPlayAndHasGameText)
				|| ActiveEffects(effect).Any(se => se.TurnTaker == turnTaker);
		}

		protected bool CanActivateEffect(Card card, string effect)
		{
			return ActiveEffects(effect).Any(se => se.Card == card);
		}

		protected bool ActivateFormOngoing(string effect, TurnTaker turnTaker, Card card = null)
		{
			// A non-null turnTaker wins; card is used only when turnTaker is null.
			return turnTaker != null ? CanActivateEffect(FindTurnTakerController(turnTaker), effect) : CanActivateEffect(card, effect);
		}

		protected IEnumerator ShouldActivateEffect(string effect, List<bool> storedResults)
		{
			List<YesNoDecision> decisions = new List<YesNoDecision>();
			IEnumerator coroutine = MakeYesNoDecision(DecisionMaker, SelectionType.ActivateEffect, decisions);
			if (UseUnityCoroutines) { yield return GameController.StartCoroutine(coroutine); }
			else { GameController.ExhaustCoroutine(coroutine); }
			// Adds exactly one result, true only for a completed decision answered yes.
			storedResults.Add(DidPlayerAnswerYes(decisions));
		}

		protected bool IsTrue(List<bool> storedResults)
		{
			// Reads only the first result: [false, true] gives false, and an empty list gives
			// false.
			return storedResults.Count() > 0 && storedResults.First();
		}
	}
}
