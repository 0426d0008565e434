/*
 * Creates fonts in one fixed family, rejecting through Assert any size outside 1 to 60 before
 * construction; the one-argument overload always uses the regular style.
 */
using System.Drawing;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.BuildingBlocks.Customization;

public static class CustomFont
{
	private const string FontFamilyName = "Microsoft Sans Serif";

	public static Font GetFont(int size)
	{
		Assert.IsWithinRange(size, 1, 60);
		return new Font(FontFamilyName, size, FontStyle.Regular);
	}

	public static Font GetFont(int size, FontStyle fontStyle)
	{
		Assert.IsWithinRange(size, 1, 60);
		return new Font(FontFamilyName, size, fontStyle);
	}
}
