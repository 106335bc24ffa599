/*
 * Evaluates a formula by recursive descent, one method per precedence level: ParseSum,
 * ParseProduct, ParsePower, ParseUnary, then ParseNumber, and a parenthesis starts over at
 * ParseSum. All of them share the text and the read position in fields, each moving the position
 * past what it consumes, so one instance evaluates one expression at a time.
 */
using System;
using System.Globalization;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Evaluates an arithmetic formula: numbers (dot decimals), + - * / ^, unary signs and
    /// parentheses, with the usual precedence; ^ binds right to left.
    /// </summary>
    public class ExpressionParser
    {
        private string _text;
        private int _position;

        public float Evaluate(string expression)
        {
            _text = expression;
            _position = 0;
            double result = ParseSum();
            SkipSpaces();
            // Leftover text is an error, not ignored: "2 3" reads 2, stops at the 3 and throws.
            if (_position < _text.Length)
            {
                throw new FormatException($"Unexpected '{_text[_position]}' at {_position} in \"{_text}\"");
            }
            return (float)result;
        }

        private double ParseSum()
        {
            double value = ParseProduct();
            while (TryTake('+') || TryTake('-'))
            {
                // TryTake has already moved past the operator, so the character before the
                // position shows which one matched. The loop keeps minus left-associative: 8-3-2
                // is (8-3)-2 = 3.
                value = _text[_position - 1] == '+' ? value + ParseProduct() : value - ParseProduct();
            }
            return value;
        }

        private double ParseProduct()
        {
            double value = ParsePower();
            while (TryTake('*') || TryTake('/'))
            {
                value = _text[_position - 1] == '*' ? value * ParsePower() : value / ParsePower();
            }
            return value;
        }

        private double ParsePower()
        {
            double value = ParseUnary();
            // Recursing for the exponent makes ^ right-associative, so 2^3^2 is 2^9 = 512. The
            // base comes from ParseUnary, so a sign binds tighter than ^, and -2^2 is (-2)^2 = 4.
            return TryTake('^') ? Math.Pow(value, ParsePower()) : value;
        }

        private double ParseUnary()
        {
            if (TryTake('-'))
            {
                return -ParseUnary();
            }
            if (TryTake('+'))
            {
                return ParseUnary();
            }
            if (TryTake('('))
            {
                double value = ParseSum();
                if (!TryTake(')'))
                {
                    throw new FormatException($"Missing ')' at {_position} in \"{_text}\"");
                }
                return value;
            }
            return ParseNumber();
        }

        private double ParseNumber()
        {
            SkipSpaces();
            int start = _position;
            // Digits and dots are taken as one run, so "1.2.3" reaches double.Parse whole and
            // fails there with a FormatException. An empty string throws "Number expected" at 0.
            while (_position < _text.Length && (char.IsDigit(_text[_position]) || _text[_position] == '.'))
            {
                _position++;
            }
            if (start == _position)
            {
                throw new FormatException($"Number expected at {start} in \"{_text}\"");
            }
            return double.Parse(_text.Substring(start, _position - start), CultureInfo.InvariantCulture);
        }

        private bool TryTake(char token)
        {
            SkipSpaces();
            if (_position < _text.Length && _text[_position] == token)
            {
                _position++;
                return true;
            }
            return false;
        }

        private void SkipSpaces()
        {
            while (_position < _text.Length && char.IsWhiteSpace(_text[_position]))
            {
                _position++;
            }
        }
    }
}
