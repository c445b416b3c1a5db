/*
 * Civics game values that read a citizen's skillset. Two boolean conditions become true once the
 * profession or specialty count reaches a configured limit, and two numeric values return those
 * counts. Each one first evaluates its Citizen game value against the action context and stops
 * with a failure result when no user comes back. The Description overrides supply the readable
 * text for each value, built from the null-safe descriptions of their inputs.
 */
namespace Eco.Welbeto.PlayerManager
{
	using Eco.Gameplay.Civics.GameValues;
	using Core.Controller;
	using Core.Utils;
	using Core.Utils.PropertyScanning;
	using Eco.Gameplay.GameActions;
	using Eco.Gameplay.Players;
	using Shared.Localization;
	using Shared.Networking;
	using System.Linq;
	/// <summary>
	/// Container for Civics Tools values.
	/// </summary>
	public class GameValuesStats
	{
		/// <summary>
		/// Check how many professions user has and fail when more than set value.
		/// </summary>
		[Eco, LocCategory("Citizens"), LocDisplayName("Maximum Allowed Professions"), LocDescription(desc)]
		[NoAutogenCode]
		public class ProfessionsRequirements : GameValue<bool>
		{
			private const string desc = "(<color=yellow><i>WelbetoToolbox</i></color>)                                Detects if a citizen has set number of professions.";

			[Eco, LocDescription("The citizen to test.")]
			public GameValue<User> Citizen { get; set; }

			[Eco, LocDescription("Number of professions.")]
			public GameValue<float> MaxAllowedProfessions { get; set; } = Make.Number(0f);

			public override LocString Description()
			{
				return Localizer.Do($"{Citizen.DescribeNullSafe()} <color=yellow>has</color> {MaxAllowedProfessions.DescribeNullSafe()} <color=yellow>professions</color>");
			}

			/// <summary>
			/// Resolves the citizen, then the limit, and compares with &gt;=, so reaching the limit
			/// already yields true together with a message. For example, with MaxAllowedProfessions
			/// 2 and a ProfessionCount of 2 the result is true, while a count of 1 gives plain
			/// false. With the default limit of 0, every resolved citizen yields true.
			/// </summary>
			public override Eval<bool> Value(IContextObject action)
			{
				var citizen = Citizen?.Value(action);
				if (citizen?.Val == null)
				{
					// When no user resolves, the result is false, with the citizen evaluation's
					// message prefixed by a label naming this class.
					return citizen.Prepend<bool>($"Invalid User in {nameof(ProfessionsRequirements)}:", false);
				}
				var maxProfessions = MaxAllowedProfessions?.Value(action);
				if (citizen.Val.Skillset.ProfessionCount >= maxProfessions.Val)
				{
					// The message shows the limit formatted from its float value, so a limit of 2
					// reads as 2.
					return Eval.MakeStr($"<color=white>You</color> <color=yellow>cannot have more</color> than <color=white>{maxProfessions.Val} professions!</color>", true);
				}
				return false;
			}
		}

		/// <summary>
		/// Check how many specialisations user has and fail when more than set value.
		/// </summary>
		[Eco, LocCategory("Citizens"), LocDisplayName("Maximum Allowed Specialisations"), LocDescription(desc)]
		[NoAutogenCode]
		public class SpecialisationReqs : GameValue<bool>
		{
			private const string desc = "(<color=yellow><i>WelbetoToolbox</i></color>)                                Detects if a citizen has set number of professions.";

			[Eco, LocDescription("The citizen to test.")]
			public GameValue<User> Citizen { get; set; }

			[Eco, LocDescription("Number of specialisations.")]
			public GameValue<float> MaxAllowedSpecs { get; set; } = Make.Number(0f);

			public override LocString Description()
			{
				return Localizer.Do($"{Citizen.DescribeNullSafe()} <color=yellow>has</color> {MaxAllowedSpecs.DescribeNullSafe()} <color=yellow>specialisations</color>");
			}

			/// <summary>
			/// Same flow as the professions check but reads SpecialtyCount. With MaxAllowedSpecs 1,
			/// a citizen holding one specialty yields true and the message, and one holding none
			/// yields false.
			/// </summary>
			public override Eval<bool> Value(IContextObject action)
			{
				var citizen = Citizen?.Value(action);
				if (citizen?.Val == null)
				{
					return citizen.Prepend<bool>($"Invalid User in {nameof(SpecialisationReqs)}:", false);
				}
				var maxSpecs = MaxAllowedSpecs?.Value(action);
				if (citizen.Val.Skillset.SpecialtyCount >= maxSpecs.Val)
				{
					return Eval.MakeStr($"<color=white>You</color> <color=yellow>cannot have more</color> than <color=white>{maxSpecs.Val} specialisations!</color>", true);
				}
				return false;
			}
		}

		/// <summary>
		/// Returns number of citizen's professions set.
		/// </summary>
		[Eco, LocCategory("Citizens"), LocDescription(desc), LocDisplayName("Citizen's Professions")]
		public class CitizenProfessions : GameValue<float>
		{
			private const string desc = "(<color=yellow><i>WelbetoToolbox</i></color>)                                                                                                                                                                                  Current number of citizen's professions.";

			public override LocString Description()
			{
				return Localizer.DoStr($"{Citizen.DescribeNullSafe()}'s <color=yellow>current number of professions</color>");
			}

			[Eco, LocDescription("The citizen whose professions we're checking."), CanAutoAssign]
			public GameValue<User> Citizen { get; set; }

			/// <summary>
			/// Returns the profession count cast to float, together with a message that links the
			/// user and ends with the words Selected condition.
			/// </summary>
			public override Eval<float> Value(IContextObject action)
			{
				var user = Citizen?.Value(action);
				// If no user resolves, FailNullSafeFloat produces the failure result, labelled
				// with the Citizen property name.
				if (user?.Val == null) { return this.FailNullSafeFloat(user, nameof(Citizen)); }

				var number = user.Val.Skillset.ProfessionCount;
				return Eval.MakeStr($"{user.Val.UILink()} has <color=white>{number}</color> <color=yellow>professions</color>. <br>Selected condition", (float)number);
			}
		}

		/// <summary>
		/// Returns number of citizen's specialisations set.
		/// </summary>
		[Eco, LocCategory("Citizens"), LocDescription(desc), LocDisplayName("Citizen's Specialisations")]
		public class CitizenSpecialisations : GameValue<float>
		{
			private const string desc = "(<color=yellow><i>WelbetoToolbox</i></color>)                                                                                                                                                                              Current number of citizen's specialisations.";

			public override LocString Description()
			{
				return Localizer.DoStr($"{Citizen.DescribeNullSafe()}'s <color=yellow>current number of specialisations</color>");
			}

			[Eco, LocDescription("The citizen whose specialisations we're checking."), CanAutoAssign]
			public GameValue<User> Citizen { get; set; }

			/// <summary>
			/// Mirrors CitizenProfessions but reads SpecialtyCount, so a citizen with two
			/// specialties yields 2f along with the linking message.
			/// </summary>
			public override Eval<float> Value(IContextObject action)
			{
				var user = Citizen?.Value(action);
				if (user?.Val == null) { return this.FailNullSafeFloat(user, nameof(Citizen)); }

				var number = user.Val.Skillset.SpecialtyCount;
				return Eval.MakeStr($"{user.Val.UILink()} has <color=white>{number}</color> <color=yellow>specialisations</color>. <br>Selected condition", (float)number);
			}
		}
	}
}
