/*
 * Pulls JSON text one node at a time. Read steps through Start, Field, Value and Close nodes,
 * keeping each open container's closer on a stack and the current node and value in fields.
 * SkipSubtree, ParseSubtree and SkipToField are loops over Read that judge their place by the
 * stack's depth. All characters pass through NextChar, which tracks the position that Expected
 * puts into each StrupleExpectingException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using static System.Linq.Enumerable;

namespace Grimoire
{
    /// <summary>
    /// Characters are taken with Peek and Read alone, so nothing past the last node read is taken
    /// from the given reader.
    /// </summary>
    internal sealed class StrupleTextReader : IDisposable
    {
        /// <summary>
        /// None comes before the first Read, Field after a member name and its colon, Value after a
        /// scalar, and End once Read has returned false.
        /// </summary>
        enum Node { None, Start, Close, Field, Value, End }

        /// <summary>
        /// Named in errors where a value is missing; "number" stands for a leading '-' or digit.
        /// </summary>
        static readonly string[] ValueTokens = { "{", "[", "\"", "number", "true", "false", "null" };

        TextReader _reader;
        bool _ownReader;
        /// <summary>
        /// The closing character of each open object ('}') and array (']'), innermost on top.
        /// </summary>
        Stack<char> _containers = new Stack<char>();
        Node _node = Node.None;
        /// <summary>
        /// The member name on a Field, the scalar (string, double, bool or null) on a Value,
        /// otherwise null.
        /// </summary>
        object _value;
        /// <summary>
        /// Characters consumed so far, which is also the zero-based index of the next one; line and
        /// column are one-based and point at that same character.
        /// </summary>
        long _position;
        int _line = 1;
        int _column = 1;

        public StrupleTextReader(string struple) : this(new StringReader(struple), true)
        {
        }

        public StrupleTextReader(TextReader reader, bool ownReader)
        {
            _reader = reader;
            _ownReader = ownReader;
        }

        public bool Read()
        {
            // A value must follow here; at the top level, empty or all-white-space input ends the
            // reader instead of failing.
            if (_node == Node.None || _node == Node.Field)
            {
                SkipWhiteSpace();
                if (_node == Node.None && _reader.Peek() < 0)
                {
                    _node = Node.End;
                    return false;
                }
                ReadValue(null);
                return true;
            }
            // After the outermost container closes, or after a top-level scalar, nothing more is
            // read, so trailing text stays in the TextReader.
            if (_node == Node.End || _node != Node.Start && _containers.Count == 0)
            {
                _node = Node.End;
                return false;
            }
            SkipWhiteSpace();
            var closer = _containers.Peek();
            if (_reader.Peek() == closer)
            {
                NextChar();
                _containers.Pop();
                _value = null;
                _node = Node.Close;
                return true;
            }
            // Right after the start a close may come instead of a member; after a value, a comma first.
            string orClose = null;
            if (_node == Node.Start)
            {
                orClose = closer.ToString();
            }
            else
            {
                Expect(',', closer.ToString());
            }
            // In an array the next node is a value; in an object it is a quoted name and a colon,
            // leaving a Field whose value the next Read takes.
            if (closer == ']')
            {
                ReadValue(orClose);
                return true;
            }
            Expect('"', orClose);
            _value = ReadString();
            Expect(':', null);
            _node = Node.Field;
            return true;
        }

        public void SkipSubtree()
        {
            if (_node == Node.None || _node == Node.Field)
            {
                Read();
            }
            // A container is read until its own closer pops the stack below the entry depth,
            // leaving the reader on that Close; a scalar is already consumed.
            if (_node == Node.Start)
            {
                var depth = _containers.Count;
                while (_containers.Count >= depth)
                {
                    Read();
                }
            }
        }

        public object ParseSubtree()
        {
            // Read returns false here only for empty top-level input.
            if ((_node == Node.None || _node == Node.Field) && !Read())
            {
                throw Expected(ValueTokens);
            }
            if (_node != Node.Start)
            {
                return _value;
            }
            // Each Read lands on an item's first node and the recursive call consumes through its
            // last, so [1,[2]] gives { 1.0, object[] { 2.0 } }.
            if (_containers.Peek() == ']')
            {
                var items = new List<object>();
                while (Read() && _node != Node.Close)
                {
                    items.Add(ParseSubtree());
                }
                return items.ToArray();
            }
            var struple = new Struple();
            while (Read() && _node != Node.Close)
            {
                var name = (string)_value;
                struple[name] = ParseSubtree();
            }
            return struple;
        }

        public bool SkipToField(string field, bool searchDescendants)
        {
            if (_node == Node.None && !Read())
            {
                return false;
            }
            // The current Field is not matched again, so repeated calls find later fields, and its
            // own value is searched as well.
            var depth = _containers.Count;
            while (Read() && _containers.Count >= depth)
            {
                // Without searchDescendants only members of the container at the starting depth
                // match, so in {"a":{"id":1},"id":3} the inner id is passed over.
                if (_node == Node.Field && (searchDescendants || _containers.Count == depth) && (string)_value == field)
                {
                    return true;
                }
            }
            // A miss has consumed through the close of the container the search started in.
            return false;
        }

        public void Dispose()
        {
            if (_ownReader)
            {
                _reader.Dispose();
            }
        }

        /// <summary>
        /// orClose names a closer that may stand here instead of a value, and is used only in the
        /// error.
        /// </summary>
        void ReadValue(string orClose)
        {
            SkipWhiteSpace();
            var c = _reader.Peek();
            _value = null;
            _node = Node.Value;
            switch (c)
            {
                case '{':
                case '[':
                    NextChar();
                    _containers.Push(c == '{' ? '}' : ']');
                    _node = Node.Start;
                    break;
                case '"':
                    NextChar();
                    _value = ReadString();
                    break;
                case 't':
                    ReadWord("true");
                    _value = true;
                    break;
                case 'f':
                    ReadWord("false");
                    _value = false;
                    break;
                case 'n':
                    ReadWord("null");
                    break;
                default:
                    // A value must start with '-' or a digit here, so '.5' or '+1' fails, listing
                    // every value token and any allowed closer.
                    if (c != '-' && !IsDigit(c))
                    {
                        throw Expected(ValueTokens.Append(orClose).ToArray());
                    }
                    _value = ReadNumber();
                    break;
            }
        }

        /// <summary>
        /// orElse is an alternative named only in the error message.
        /// </summary>
        void Expect(char token, string orElse)
        {
            SkipWhiteSpace();
            if (_reader.Peek() != token)
            {
                throw Expected(token.ToString(), orElse);
            }
            NextChar();
        }

        /// <summary>
        /// The first letter was only peeked, so each letter must follow in turn; "[tru]" fails at
        /// the ']' naming 'true'.
        /// </summary>
        void ReadWord(string word)
        {
            foreach (var c in word)
            {
                if (_reader.Peek() != c)
                {
                    throw Expected(word);
                }
                NextChar();
            }
        }

        /// <summary>
        /// Starts after the opening quote and consumes through the closing one; end of input inside
        /// the text asks for '"'.
        /// </summary>
        string ReadString()
        {
            var text = new StringBuilder();
            while (true)
            {
                var c = _reader.Peek();
                if (c < 0)
                {
                    throw Expected("\"");
                }
                NextChar();
                if (c == '"')
                {
                    return text.ToString();
                }
                if (c != '\\')
                {
                    text.Append((char)c);
                    continue;
                }
                var escape = _reader.Peek();
                // Escape letters map by index into the parallel string below; 'u', at index eight,
                // is decoded separately.
                var index = "\"\\/bfnrtu".IndexOf((char)escape);
                if (index < 0)
                {
                    throw Expected("\"", "\\", "/", "b", "f", "n", "r", "t", "u");
                }
                NextChar();
                if (escape != 'u')
                {
                    text.Append("\"\\/\b\f\n\r\t"[index]);
                    continue;
                }
                // Four hex digits of either case make one UTF-16 unit: "00e9" gives 0, 0, 14, then
                // 14*16+9 = 233.
                var code = 0;
                for (var i = 0; i < 4; i++)
                {
                    var digit = "0123456789abcdef".IndexOf(char.ToLowerInvariant((char)_reader.Peek()));
                    if (digit < 0)
                    {
                        throw Expected("0-9", "a-f", "A-F");
                    }
                    NextChar();
                    code = code * 16 + digit;
                }
                text.Append((char)code);
            }
        }

        /// <summary>
        /// Takes an optional minus, integer digits, an optional fraction and an optional signed
        /// exponent, each digit group needing one digit or more; "-1.5e2" parses to -150.
        /// </summary>
        double ReadNumber()
        {
            var number = new StringBuilder();
            if (_reader.Peek() == '-')
            {
                number.Append((char)NextChar());
            }
            ReadDigits(number);
            if (_reader.Peek() == '.')
            {
                number.Append((char)NextChar());
                ReadDigits(number);
            }
            if (_reader.Peek() == 'e' || _reader.Peek() == 'E')
            {
                number.Append((char)NextChar());
                if (_reader.Peek() == '+' || _reader.Peek() == '-')
                {
                    number.Append((char)NextChar());
                }
                ReadDigits(number);
            }
            return double.Parse(number.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        void ReadDigits(StringBuilder number)
        {
            if (!IsDigit(_reader.Peek()))
            {
                throw Expected("0-9");
            }
            while (IsDigit(_reader.Peek()))
            {
                number.Append((char)NextChar());
            }
        }

        static bool IsDigit(int c)
        {
            return c >= '0' && c <= '9';
        }

        void SkipWhiteSpace()
        {
            while (_reader.Peek() >= 0 && char.IsWhiteSpace((char)_reader.Peek()))
            {
                NextChar();
            }
        }

        /// <summary>
        /// Only '\n' starts a new line; any other character, '\r' included, moves the column by
        /// one.
        /// </summary>
        int NextChar()
        {
            var c = _reader.Read();
            _position++;
            if (c == '\n')
            {
                _line++;
                _column = 1;
            }
            else
            {
                _column++;
            }
            return c;
        }

        /// <summary>
        /// A null token stands for one that is not taken at this point, such as a close after a comma.
        /// </summary>
        StrupleExpectingException Expected(params string[] tokens)
        {
            // Null alternatives are dropped, so the message and Expecting name only tokens
            // possible at this point.
            var expecting = tokens.Where(token => token != null).ToArray();
            var message = string.Format("Expecting {0} at line {1}, column {2} (position {3}).",
                string.Join(" or ", expecting.Select(token => "'" + token + "'")), _line, _column, _position);
            return new StrupleExpectingException(message)
            {
                Expecting = expecting,
                Position = _position,
                Line = _line,
                Column = _column,
            };
        }
    }
}
