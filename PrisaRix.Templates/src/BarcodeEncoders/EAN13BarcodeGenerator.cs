/*
 * Builds the 95-module EAN-13 pattern for a 12-digit value by appending the computed check digit,
 * then joining guard bars with 7-character codes looked up per digit in static tables. The leading
 * digit is never drawn directly; through FirstDigitPatterns it picks whether each of the six left
 * digits uses LCode or GCode, while the right six always use RCode. The only shared state is the
 * read-only tables, so each call is independent. The total is 3 + 6×7 + 5 + 6×7 + 3 = 95
 * characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrisaRix.Templates.BarcodeEncoders;

public class EAN13BarcodeGenerator
{
	public static string EncodeToEAN13Pattern(string content)
	{
		// Only the length is checked; a non-digit character fails later, with int.Parse in the
		// checksum or a missing key in a table lookup.
		if(content.Length != 12) throw new ArgumentException("EAN-13 content must be 12 digits long, without the checksum digit.");

		char checksumDigit = CalculateChecksumDigit(content);
		content += checksumDigit;

		char firstDigit = content[0];
		// For a leading '1' this yields L,L,G,L,G,G, so content[1] and content[2] use LCode and
		// content[3] uses GCode.
		string[] firstDigitPattern = FirstDigitPatterns[firstDigit];

		StringBuilder pattern = new StringBuilder("");

		// Left guard bar
		pattern.Append("101");

		// Encode left-hand digits
		for(int i = 1; i <= 6; i++)
		{
			char digit = content[i];
			// Index i-1 is used because content[0] is encoded only through this parity choice, so
			// the six left digits start at position 1.
			if(firstDigitPattern[i - 1] == "L")
			{
				pattern.Append(LCode[digit]);
			}
			else
			{
				pattern.Append(GCode[digit]);
			}
		}

		// Center guard bar
		pattern.Append("01010");

		// Encode right-hand digits
		for(int i = 7; i <= 12; i++)
		{
			char digit = content[i];
			pattern.Append(RCode[digit]);
		}

		// Right guard bar
		pattern.Append("101");

		return pattern.ToString();
	}

	/// <summary>
	/// Weights the 12 digits 1,3,1,3,… and returns the amount needed to reach a multiple of 10. For
	/// 400638133393: even positions give 20, odd positions give 23×3=69, sum 89, remainder 9, check
	/// digit 1.
	/// </summary>
	private static char CalculateChecksumDigit(string content)
	{
		int sum = 0;
		for(int i = 0; i < content.Length; i++)
		{
			int digit = int.Parse(content[i].ToString());
			if(i % 2 == 0)
			{
				sum += digit;
			}
			else
			{
				sum += digit * 3;
			}
		}

		int remainder = sum % 10;
		// A remainder of 0 maps to 0 rather than 10, which keeps the result a single character.
		int checksumDigit = (remainder == 0) ? 0 : (10 - remainder);
		return checksumDigit.ToString()[0];
	}

	/// <summary>
	/// Every code in the three tables is seven characters long, so each digit adds exactly seven
	/// modules to the pattern.
	/// </summary>
	private static readonly Dictionary<char, string> LCode = new Dictionary<char, string>
	{
		{ '0', "0001101" },
		{ '1', "0011001" },
		{ '2', "0010011" },
		{ '3', "0111101" },
		{ '4', "0100011" },
		{ '5', "0110001" },
		{ '6', "0101111" },
		{ '7', "0111011" },
		{ '8', "0110111" },
		{ '9', "0001011" }
	};

	private static readonly Dictionary<char, string> GCode = new Dictionary<char, string>
	{
		{ '0', "0100111" },
		{ '1', "0110011" },
		{ '2', "0011011" },
		{ '3', "0100001" },
		{ '4', "0011101" },
		{ '5', "0111001" },
		{ '6', "0000101" },
		{ '7', "0010001" },
		{ '8', "0001001" },
		{ '9', "0010111" }
	};

	private static readonly Dictionary<char, string> RCode = new Dictionary<char, string>
	{
		{ '0', "1110010" },
		{ '1', "1100110" },
		{ '2', "1101100" },
		{ '3', "1000010" },
		{ '4', "1011100" },
		{ '5', "1001110" },
		{ '6', "1010000" },
		{ '7', "1000100" },
		{ '8', "1001000" },
		{ '9', "1110100" }
	};

	/// <summary>
	/// This table is keyed by the leading digit; each array gives the table choice for left
	/// positions 1 to 6, and '0' uses LCode throughout.
	/// </summary>
	private static readonly Dictionary<char, string[]> FirstDigitPatterns = new Dictionary<char, string[]>
	{
		{ '0', new[] { "L", "L", "L", "L", "L", "L" } },
		{ '1', new[] { "L", "L", "G", "L", "G", "G" } },
		{ '2', new[] { "L", "L", "G", "G", "L", "G" } },
		{ '3', new[] { "L", "L", "G", "G", "G", "L" } },
		{ '4', new[] { "L", "G", "L", "L", "G", "G" } },
		{ '5', new[] { "L", "G", "G", "L", "L", "G" } },
		{ '6', new[] { "L", "G", "G", "G", "L", "L" } },
		{ '7', new[] { "L", "G", "L", "G", "L", "G" } },
		{ '8', new[] { "L", "G", "L", "G", "G", "L" } },
		{ '9', new[] { "L", "G", "G", "L", "G", "L" } }
	};

}
