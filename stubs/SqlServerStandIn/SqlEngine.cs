using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SqlServerStandIn
{
    /// <summary>
    /// A column of an in-memory table: int, or nvarchar with its length in characters (-1 for MAX).
    /// </summary>
    public class Column
    {
        public string Name;
        public bool IsInt;
        public int Length;
    }

    /// <summary>
    /// What one statement gives back: the rows it touched and, for a SELECT, its columns and rows.
    /// </summary>
    public class StatementResult
    {
        public long? RowCount;
        public List<Column> Columns;
        public List<object[]> Rows;
    }

    /// <summary>
    /// An error that SQL Server would report with this number.
    /// </summary>
    public class SqlError : Exception
    {
        public int Number { get; }

        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }
    }

    /// <summary>
    /// The tables of one connection, kept in memory, and the few statements that run on them:
    /// DROP TABLE [IF EXISTS], CREATE TABLE, DELETE FROM, INSERT INTO ... VALUES and
    /// SELECT * FROM ... [WHERE column = value].
    /// </summary>
    public class SqlEngine
    {
        private readonly Dictionary<string, (List<Column> Columns, List<object[]> Rows)> _tables = new(StringComparer.OrdinalIgnoreCase);
        private List<string> _tokens;
        private int _position;
        private IDictionary<string, object> _parameters;

        /// <summary>
        /// Drops every table, as a connection reset drops SQL Server's temp tables.
        /// </summary>
        public void Reset()
        {
            _tables.Clear();
        }

        /// <summary>
        /// Runs the statements of a batch in order; a failing statement throws after the ones before
        /// it have run.
        /// </summary>
        public IEnumerable<StatementResult> Execute(string sql, IDictionary<string, object> parameters)
        {
            _tokens = Tokenize(sql);
            _position = 0;
            _parameters = new Dictionary<string, object>(parameters, StringComparer.OrdinalIgnoreCase);
            while (_position < _tokens.Count)
            {
                if (!Accept(";"))
                {
                    yield return ExecuteStatement();
                }
            }
        }

        private StatementResult ExecuteStatement()
        {
            var keyword = Next();
            switch (keyword.ToUpperInvariant())
            {
                case "DROP":
                    Expect("TABLE");
                    var ifExists = Accept("IF") && Expect("EXISTS");
                    var dropped = Next();
                    if (!_tables.Remove(dropped) && !ifExists)
                    {
                        throw new SqlError(3701, $"Cannot drop the table '{dropped}', because it does not exist or you do not have permission.");
                    }

                    return new StatementResult();

                case "CREATE":
                    Expect("TABLE");
                    var name = Next();
                    if (_tables.ContainsKey(name))
                    {
                        throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
                    }

                    Expect("(");
                    var number = 0;
                    _tables[name] = (ReadList(() => ReadColumn(++number)), new List<object[]>());
                    return new StatementResult();

                case "DELETE":
                    // Any DELETE empties the whole table. A WHERE after the table name is read as
                    // the start of the next statement and fails with error 102, while SQL Server
                    // would filter the rows.
                    Accept("FROM");
                    var deleteFrom = GetTable(Next());
                    var deleted = deleteFrom.Rows.Count;
                    deleteFrom.Rows.Clear();
                    return new StatementResult { RowCount = deleted };

                case "INSERT":
                    Accept("INTO");
                    var insertInto = GetTable(Next());
                    var targets = insertInto.Columns;
                    if (Accept("("))
                    {
                        targets = ReadList(() => GetColumn(insertInto.Columns, Next()));
                    }

                    Expect("VALUES");
                    Expect("(");
                    var values = ReadList(ReadValue);
                    if (values.Count != targets.Count)
                    {
                        // Every count mismatch gives error 109 here. SQL Server reports 110 when
                        // there are more values than columns.
                        throw new SqlError(109, "There are more columns in the INSERT statement than values specified in the VALUES clause.");
                    }

                    var row = new object[insertInto.Columns.Count];
                    for (var i = 0; i < targets.Count; i++)
                    {
                        // Columns left out of the list stay null even if declared NOT NULL, and
                        // nvarchar lengths are never checked. SQL Server rejects both cases, with
                        // error 515 and a truncation error.
                        row[insertInto.Columns.IndexOf(targets[i])] = Convert(targets[i], values[i]);
                    }

                    insertInto.Rows.Add(row);
                    return new StatementResult { RowCount = 1 };

                case "SELECT":
                    Expect("*");
                    Expect("FROM");
                    var selectFrom = GetTable(Next());
                    IEnumerable<object[]> rows = selectFrom.Rows;
                    if (Accept("WHERE"))
                    {
                        var column = GetColumn(selectFrom.Columns, Next());
                        Expect("=");
                        var value = Convert(column, ReadValue());
                        var index = selectFrom.Columns.IndexOf(column);
                        // WHERE column = NULL matches null rows here, while SQL Server with
                        // ANSI_NULLS on matches none. Strings are also compared without SQL
                        // Server's padding of trailing spaces.
                        rows = rows.Where(x => value is string text ? string.Equals(text, x[index] as string, StringComparison.OrdinalIgnoreCase) : Equals(value, x[index]));
                    }

                    var selected = rows.ToList();
                    return new StatementResult { RowCount = selected.Count, Columns = selectFrom.Columns, Rows = selected };

                default:
                    throw new SqlError(102, $"Incorrect syntax near '{keyword}'.");
            }
        }

        private Column ReadColumn(int number)
        {
            var column = new Column { Name = Next() };
            var type = Next();
            if (type.Equals("int", StringComparison.OrdinalIgnoreCase))
            {
                column.IsInt = true;
            }
            else if (type.Equals("nvarchar", StringComparison.OrdinalIgnoreCase) && Expect("("))
            {
                var length = Next();
                column.Length = length.Equals("MAX", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(length, CultureInfo.InvariantCulture);
                Expect(")");
            }
            else
            {
                // Only int and nvarchar are known. Every other SQL Server data type fails with
                // error 2715 here.
                throw new SqlError(2715, $"Column, parameter, or variable #{number}: Cannot find data type {type}.");
            }

            // NOT NULL and NULL are read and ignored, so every column accepts null.
            Accept("NOT");
            Accept("NULL");
            return column;
        }

        /// <summary>
        /// A parameter, a string literal ('...' or N'...'), a number or NULL.
        /// </summary>
        private object ReadValue()
        {
            var token = Next();
            if (token.StartsWith("@"))
            {
                if (!_parameters.TryGetValue(token, out var value))
                {
                    throw new SqlError(137, $"Must declare the scalar variable \"{token}\".");
                }

                return value;
            }

            if (token.StartsWith("'"))
            {
                return token.Substring(1);
            }

            if (token.Equals("NULL", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return token == "-" ? -long.Parse(Next(), CultureInfo.InvariantCulture) : long.Parse(token, CultureInfo.InvariantCulture);
        }

        private static object Convert(Column column, object value)
        {
            if (value == null)
            {
                return null;
            }

            try
            {
                // A number outside the int range throws OverflowException here, instead of SQL
                // Server's arithmetic overflow error 8115.
                return column.IsInt ? System.Convert.ToInt32(value, CultureInfo.InvariantCulture) : System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                throw new SqlError(245, $"Conversion failed when converting the value '{value}' to data type int.");
            }
        }

        private (List<Column> Columns, List<object[]> Rows) GetTable(string name)
        {
            return _tables.TryGetValue(name, out var table) ? table : throw new SqlError(208, $"Invalid object name '{name}'.");
        }

        private static Column GetColumn(List<Column> columns, string name)
        {
            return columns.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? throw new SqlError(207, $"Invalid column name '{name}'.");
        }

        /// <summary>
        /// Reads comma-separated items up to the closing bracket.
        /// </summary>
        private List<T> ReadList<T>(Func<T> read)
        {
            var items = new List<T>();
            do
            {
                items.Add(read());
            }
            while (Accept(","));
            Expect(")");
            return items;
        }

        private string Next()
        {
            if (_position >= _tokens.Count)
            {
                throw new SqlError(102, "Incorrect syntax near the end of the batch.");
            }

            return _tokens[_position++];
        }

        private bool Accept(string token)
        {
            if (_position < _tokens.Count && _tokens[_position].Equals(token, StringComparison.OrdinalIgnoreCase))
            {
                _position++;
                return true;
            }

            return false;
        }

        private bool Expect(string token)
        {
            return Accept(token) ? true : throw new SqlError(102, $"Incorrect syntax near '{(_position < _tokens.Count ? _tokens[_position] : token)}'.");
        }

        /// <summary>
        /// Splits SQL text into words (names, keywords, @parameters, #tables, numbers), string
        /// literals (kept behind a leading quote) and single symbols; -- comments are dropped.
        /// </summary>
        private static List<string> Tokenize(string sql)
        {
            var tokens = new List<string>();
            var i = 0;
            while (i < sql.Length)
            {
                var c = sql[i];
                var start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n')
                    {
                        i++;
                    }
                }
                else if (c == '\'' || (char.ToUpperInvariant(c) == 'N' && i + 1 < sql.Length && sql[i + 1] == '\''))
                {
                    i = sql.IndexOf('\'', i) + 1;
                    var text = "'";
                    while (true)
                    {
                        var end = sql.IndexOf('\'', i);
                        if (end < 0)
                        {
                            throw new SqlError(105, $"Unclosed quotation mark after the character string '{sql.Substring(i)}'.");
                        }

                        text += sql.Substring(i, end - i);
                        i = end + 1;
                        if (i >= sql.Length || sql[i] != '\'')
                        {
                            break;
                        }

                        text += "'";
                        i++;
                    }

                    tokens.Add(text);
                }
                else if (char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '@')
                {
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '@' || sql[i] == '$'))
                    {
                        i++;
                    }

                    tokens.Add(sql.Substring(start, i - start));
                }
                else
                {
                    tokens.Add(c.ToString());
                    i++;
                }
            }

            return tokens;
        }
    }
}
