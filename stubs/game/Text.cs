// Stand-in for the game server's text helpers: localized strings (the stand-in has one language), links and ForEach.
namespace Eco.Shared.Localization
{
	using System;

	/// <summary>
	/// A text ready to show.
	/// </summary>
	public readonly struct LocString
	{
		private readonly string text;

		public LocString(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			return text ?? string.Empty;
		}
	}

	/// <summary>
	/// Turns text into the server's language; the stand-in has one language.
	/// </summary>
	public static class Localizer
	{
		public static LocString Do(FormattableString text)
		{
			return new LocString(text.ToString());
		}

		public static LocString DoStr(string text)
		{
			return new LocString(text);
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public class LocCategoryAttribute : Attribute
	{
		public LocCategoryAttribute(string category)
		{
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public class LocDisplayNameAttribute : Attribute
	{
		public LocDisplayNameAttribute(string name)
		{
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public class LocDescriptionAttribute : Attribute
	{
		public LocDescriptionAttribute(string description)
		{
		}
	}
}

namespace Eco.Gameplay.Systems.TextLinks
{
	using System;
	using System.Linq;
	using Eco.Gameplay.Skills;

	/// <summary>
	/// Links to things in chat and panels.
	/// </summary>
	public static class TextLinkExtensions
	{
		/// <summary>
		/// A link to a type: a skill by its display name, anything else by its name.
		/// </summary>
		public static string UILink(this Type type)
		{
			SkillTree tree = SkillTree.SkillTreeFromSkill(type);
			return tree != null ? tree.StaticSkill.UILink() : "<link=\"" + type.Name + "\">" + type.Name + "</link>";
		}
	}
}

namespace Eco.Shared.Utils
{
	using System;
	using System.Collections.Generic;

	public static class EnumerableExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (T item in items)
			{
				action(item);
			}
		}
	}
}
