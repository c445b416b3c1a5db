// Stand-in for the game server's tooltip API: the host shows each [Tooltip] method's text to the viewing player.
namespace Eco.Gameplay.Systems.Tooltip
{
	using System;
	using Eco.Gameplay.Players;

	/// <summary>
	/// A tooltip section; the number orders it among the others, which the stand-in's host doesn't do.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class TooltipAttribute : Attribute
	{
		public TooltipAttribute(int priority)
		{
		}
	}

	/// <summary>
	/// Who views the tooltip.
	/// </summary>
	public class TooltipContext
	{
		public Player Player { get; set; }
	}
}
