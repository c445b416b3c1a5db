// Stand-in for the game server's law values: a value evaluated in a law's context, with the text that explains it.
namespace Eco.Gameplay.Civics.GameValues
{
	using Eco.Gameplay.GameActions;
	using Eco.Shared.Localization;

	/// <summary>
	/// A value a law reads.
	/// </summary>
	public abstract class GameValue<T>
	{
		public abstract Eval<T> Value(IContextObject action);

		public abstract LocString Description();
	}

	/// <summary>
	/// An evaluated value and its explanation.
	/// </summary>
	public class Eval<T>
	{
		public Eval(T val, string message)
		{
			Val = val;
			Message = message;
		}

		public T Val { get; }

		public string Message { get; }

		public static implicit operator Eval<T>(T val)
		{
			return new Eval<T>(val, string.Empty);
		}

		/// <summary>
		/// Another value, with text put before this explanation.
		/// </summary>
		public Eval<TOther> Prepend<TOther>(string text, TOther val)
		{
			return new Eval<TOther>(val, text + " " + Message);
		}
	}

	public static class Eval
	{
		public static Eval<T> MakeStr<T>(string message, T val)
		{
			return new Eval<T>(val, message);
		}
	}

	/// <summary>
	/// A fixed value.
	/// </summary>
	public class ConstantValue<T> : GameValue<T>
	{
		private readonly T val;

		public ConstantValue(T val)
		{
			this.val = val;
		}

		public override Eval<T> Value(IContextObject action)
		{
			return val;
		}

		public override LocString Description()
		{
			return Localizer.DoStr(val?.ToString());
		}
	}

	public static class Make
	{
		public static GameValue<float> Number(float number)
		{
			return new ConstantValue<float>(number);
		}
	}

	public static class GameValueExtensions
	{
		public static string DescribeNullSafe<T>(this GameValue<T> value)
		{
			return value == null ? "(not set)" : value.Description().ToString();
		}

		/// <summary>
		/// The 0 a number gives when an input it needs is missing, saying which.
		/// </summary>
		public static Eval<float> FailNullSafeFloat<T>(this GameValue<float> value, Eval<T> input, string inputName)
		{
			return new Eval<float>(0f, "Missing " + inputName + " in " + value.GetType().Name + ". " + input?.Message);
		}
	}
}

namespace Eco.Gameplay.GameActions
{
	/// <summary>
	/// What a law is evaluated for.
	/// </summary>
	public interface IContextObject
	{
	}
}

namespace Eco.Core.Controller
{
	using System;

	/// <summary>
	/// Marks what the law editor shows.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class EcoAttribute : Attribute
	{
	}
}

namespace Eco.Core.Utils
{
	using System;

	/// <summary>
	/// Marks a class the host generates no code for.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class NoAutogenCodeAttribute : Attribute
	{
	}
}

namespace Eco.Core.Utils.PropertyScanning
{
	using System;

	/// <summary>
	/// Marks an input the law editor may fill by itself.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class CanAutoAssignAttribute : Attribute
	{
	}
}
