/*
 * Produces random test data from one shared Xorshift: integers, booleans, strings mixing ASCII and
 * Japanese, enum members and whole BreakFast elements. Each Change method returns a value that
 * differs from its input in one randomly chosen field, redrawing until the result is unequal.
 * ElementsValue fills a list from ElementValue between separators, then passes it through the
 * Algorithm cleanup and normalization steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class Arbitrary
{
	/// <summary>
	/// Every method draws from this one generator, so each call advances it and results depend on
	/// call order.
	/// </summary>
	private static Xorshift random = new();

	public static readonly string TextASCII =
		"!\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~";

	public static readonly string TextJa =
		"あのイーハトーヴォのすきとおった風、夏でも底に冷たさをもつ青いそら、うつくしい森で飾られたモリーオ市、郊外のぎらぎらひかる草の波。";

	public static int Integer(int minLength, int maxLength)
	{
		// An empty or inverted range returns 0, not minLength; Integer(5, 5) gives 0.
		if (maxLength - minLength <= 0)
		{
			return 0;
		}

		// The remainder keeps the offset under the range width, so Integer(0, 100) adds an offset
		// below 100 and never reaches maxLength.
		return minLength + (int) random.Generate() % (maxLength - minLength);
	}

	public static bool Boolean()
	{
		return random.Uniform() < 0.5;
	}

	public static string Text(int minLength, int maxLength)
	{
		if (maxLength - minLength <= 0)
		{
			return "";
		}
		//文字数
		var length = Integer(minLength, maxLength);
		//文字列
		var chars = new List<char>();
		// The length comes from Integer, so it stays below maxLength; Text(0, 30) yields at most
		// 29 characters.
		for (var i = 0; i < length; i++)
		{
			// Each character flips a fair coin between the ASCII table and the Japanese sentence,
			// so one string can mix both sets.
			if (random.Uniform() < 0.5)
			{
				//ASCII
				var asciiChar = TextASCII[(int) random.Generate() % TextASCII.Length];
				chars.Add(asciiChar);
			}
			else
			{
				//日本語
				var japaneseChar = TextJa[(int) random.Generate() % TextJa.Length];
				chars.Add(japaneseChar);
			}
		}

		return new string(chars.ToArray());
	}

	public static string ChangeText(string text)
	{
		string newText;
		//差分のある文字列を生成する
		do
		{
			// The new string comes from Text(0, 100) whatever the input length, and the loop
			// repeats only while it equals the input.
			newText = Text(0, 100);
		} while (newText == text);

		return newText;
	}

	public static T EnumT<T>() where T : struct, IConvertible
	{
		if (!typeof(T).IsEnum)
		{
			throw new ArgumentException("T must be an enumerated type");
		}

		var values = (T[]) Enum.GetValues(typeof(T));
		return values[random.Generate() % values.Length];
	}

	public static T ChangeEnumT<T>(T now) where T : struct, IConvertible
	{
		T dest;
		// Repeats until a different member is drawn, so T needs at least two distinct values for
		// the loop to end.
		do
		{
			dest = EnumT<T>();
		} while (dest.Equals(now));

		return dest;
	}

	public static BreakFast.Element.CommonContentType CommonContent()
	{
		return new BreakFast.Element.CommonContentType
		{
			AnimationModeValue = EnumT<BreakFast.AnimationMode>(),
			ElementColor = EnumT<BreakFast.ElementColorType>(),
			ElementLayout = EnumT<BreakFast.ElementLayoutType>(),
			GridLayout = EnumT<BreakFast.GridLayoutType>(),
			FrameLayout = EnumT<BreakFast.FrameLayoutType>(),
			GroupColor = EnumT<BreakFast.ElementColorType>(),
			VerticalAlign = EnumT<BreakFast.VerticalAlignType>(),
			State = new BreakFast.Element.GroupState()
		};
	}

	public static BreakFast.Element.CommonContentType ChangeCommonContent(BreakFast.Element.CommonContentType now)
	{
		// Exactly one of the three fields is changed, each with a one-in-three chance; the
		// argument itself is modified and then returned.
		switch (random.Generate() % 3u)
		{
			case 0:
				now.AnimationModeValue = Arbitrary.ChangeEnumT(now.AnimationModeValue);
				break;
			case 1:
				now.ElementColor = Arbitrary.ChangeEnumT(now.ElementColor);
				break;
			case 2:
				now.ElementLayout = Arbitrary.ChangeEnumT(now.ElementLayout);
				break;
		}

		return now;
	}

	public static BreakFast.ElementText ElementTextValue()
	{
		return new BreakFast.ElementText(
			new BreakFast.ElementText.ContentType
			{
				ContentText = Text(0, 30),
				Caption = Text(0, 10),
				TextAlignment = EnumT<BreakFast.TextAlignmentMode>(),
				TextSize = EnumT<BreakFast.TextSizeMode>(),
				TextVerticalAlignment = EnumT<BreakFast.TextVerticalAlignmentMode>(),
				TextHeight = EnumT<BreakFast.HightType>(),
				Common = CommonContent()
			}
		);
	}

	public static BreakFast.ElementText ChangeElementText(BreakFast.ElementText now)
	{
		var content = now.Content;
		// One of four content fields is altered, and a new ElementText is then built from that
		// content.
		switch (random.Generate() % 4u)
		{
			case 0:
				content.ContentText = ChangeText(content.ContentText);
				break;
			case 1:
				content.Caption = ChangeText(content.Caption);
				break;
			case 2:
				content.TextAlignment = ChangeEnumT(content.TextAlignment);
				break;
			case 3:
				content.TextSize = ChangeEnumT(content.TextSize);
				break;
		}

		return new BreakFast.ElementText(content);
	}

	public static BreakFast.ElementImage ElementImageValue()
	{
		return new BreakFast.ElementImage(
			new BreakFast.ElementImage.ContentType
			{
				Type = EnumT<BreakFast.ImageType>(),
				ImageBytes = new byte[] { },
				ImagePathForDebug = "",
				VideoRelativePath = Text(0, 10),
				VideoAbsolutePath = Text(0, 10),
				VideoThumbnailBytes = new byte[] { },
				Clip = EnumT<BreakFast.ClipMode>(),
				Height = EnumT<BreakFast.HightType>(),
				Caption = Text(0, 10),
				Common = CommonContent()
			},
			false
		);
	}

	public static BreakFast.ElementWidget ElementWidgetValue()
	{
		var content = new BreakFast.ElementWidget.ContentType
		{
			Title = Text(0, 10),
			Caption = Text(0, 10),
			Common = CommonContent(),
			Type = EnumT<BreakFast.WidgetType>()
		};
		// Dice members and Universe strings are newline-joined lists of up to nine short random
		// strings.
		content.Dice.Members = string.Join("\n",
			Enumerable.Range(0, (int) random.Generate() % 10).Select(i => Text(0, 10)).ToArray());
		content.WebCamera.DeviceName = Text(0, 10);
		content.Timer.UseLimitTime = random.Uniform() < 0.5;
		content.Timer.Minutes = (int) random.Generate() % 100;
		content.Timer.Seconds = (int) random.Generate() % 60;
		content.Universe.Strings = string.Join("\n",
			Enumerable.Range(0, (int) random.Generate() % 10).Select(i => Text(0, 10)).ToArray());
		return new BreakFast.ElementWidget(content);
	}

	public static BreakFast.ElementSeparator ElementSeparatorValue()
	{
		return new BreakFast.ElementSeparator();
	}

	public static BreakFast.Element ElementValue()
	{
		Func<BreakFast.Element>[] elements =
		{
			ElementTextValue,
			ElementImageValue,
			ElementWidgetValue,
			ElementSeparatorValue,
		};
		// Each of the four generators is picked with equal chance and invoked on the spot.
		return elements[random.Generate() % elements.Length]();
	}

	public static List<BreakFast.Element> ElementsValue(int minLength, int maxLength)
	{
		var length = Integer(minLength, maxLength);
		var list = new List<BreakFast.Element>();
		// Separators bracket the random elements, giving length + 2 entries before cleanup.
		list.Add(ElementSeparatorValue());
		for (var i = 0; i < length; i++)
		{
			list.Add(ElementValue());
		}

		list.Add(ElementSeparatorValue());
		// Separators are the token handed to CleanDuplicatedToken, and its CleanList goes on to
		// NormalizeCommonAttributes with false.
		var normalizedList = Algorithm.CleanDuplicatedToken(list, e =>
			e.GetElementType() == BreakFast.ElementType.Separator).CleanList;
		return Algorithm.NormalizeCommonAttributes(normalizedList, false);
	}
}
