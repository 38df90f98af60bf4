using System;
using System.Data;
using Sony.RaldaVo.Tools;
using System.Reflection;
using System.Collections;
using System.Text;

using Sony.RaldaVo.MediaMgr.DataAccess;


namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	/// <summary>
    /// the class will hold two cashed <see cref="DbCommandFactory"/> one for
    /// property object and the oyther for all other common classes
	/// </summary>

    public class DbCommandFactoryMapper
    {
        /// <summary>
        ///   the <see cref="DbCommandFactory"/> for most of the Manager classes
        /// </summary>
        private DbCommandFactory m_commonFactory;
    
        /// <summary>
        ///   the <see cref="DbCommandFactory"/> for the <see cref="Property"/> object
        /// </summary>
        private DbCommandFactory m_propertyFactory;



        /// <summary>
        ///   creates a now instance of a <see cref="DbCommandFactoryMapper"/> 
        ///   and intializes the two <see cref="DbCommandFactory"/>
        ///   wih the <see cref="ClassMapper"/>
        /// </summary>
        /// <param name="mapper">
        ///   The class mapper to map the results of a SELECT statement to an IDataReader.
        /// </param>

        public DbCommandFactoryMapper( ClassMapper mapper )
        {
            m_commonFactory   = new DbCommandFactory( mapper );
            // Both factories are built over the same class mapper.
            m_propertyFactory = new PropertyDbCommandFactory( mapper );
        } // end ctor DbCommandFactoryMapper( ClassMapper )



        /// <summary>
        ///   returns as special command factory for 
        ///   the Property object
        /// </summary>
        /// <param name="objectType">the type of the object to get the command factory</param>
        /// <returns>the command factory for the objetType </returns>
        public DbCommandFactory GetCommandFactory( System.Type objectType )
        {
            // This is an exact type comparison, so a subclass of Property gets the common factory.
            if ( objectType == typeof( Property ) )
            {
                return m_propertyFactory;
            }
            else
            {
                return m_commonFactory;
            }
        } // end GetCommandFactory( objectType )


    } // end class DbCommandFactoryMapper

    /// <summary>
    /// helper functions that can be used by a CommandFactory to build a command
    /// </summary>
    public class CommandFactoryHelper
    {
        public const char   MatchManyChar       = '*';
        public const char   MatchOneChar        = '?';
        public const char   SqlWildcardEscapeChar = '!';
        public const string SqlWildcardEscapeStr  = "!";
        public const char   SqlMatchManyChar    = '%';
        public const string SqlMatchManyStr     = "%";
        public const char   SqlMatchOneChar     = '_';
        public const string SqlMatchOneStr      = "_";


        /// <summary>
		/// Returns a version of value with any not quoted wildcard characters
		/// translated to their SQL wildcard counterparts.
		///   '*' becomes '%'
		///   '?' becomes '_'
		/// Also, SQL wildcard chars are escaped with '!' so that they are matched literally.
		///   '%' becomes '!%'
		///   '_' becomes '!_'
		///   '!' becomes '!!'
		///   '[' becomes '![' (only if quoted)
		///   ']' becomes '!]' (only if quoted)
		/// </summary>
		public static string SwapWildcardsAndEscape( LeafNode node )
		{
			// Example: unquoted "a*b?_%" becomes "a%b_!_!%". A quoted '*' or '?' is kept as
			// itself.
			string         value;
			LiteralRanges  literalRangesOrNull;

			// Determine the string value and the quoted ranges within the string
			// (via dynamic type casting).
			if ( node is PropertyLeafNode )
			{
				// PropertyValue is cast to string, so a non-string property value throws here.
				value = ( string )( ( PropertyLeafNode )node ).PropertyValue;
				literalRangesOrNull = ( ( PropertyLeafNode )node ).LiteralRanges;
			}
			else if ( node is TextLeafNode )
			{
				value = ( ( TextLeafNode )node ).Value;
				literalRangesOrNull = ( ( TextLeafNode )node ).LiteralRanges;
			}
			else
			{
				throw new DataAccessException( "Unsupproted LeafNode passed to SwapWildcardsAndEscape: " 
					+ node.ToString() );
			}

			// Allocate an StringBuilder instance.  Reserve enough room in that StringBuilder to
			// account for escape characters we will add, plus a small constant for additional escape
			// characters.
			StringBuilder sb = new StringBuilder( value.Length + 10 );

			// Process each character in the input string
			for ( int i = 0; i < value.Length; i++ )
			{
				// Is this character quoted?
				bool quoted = ( literalRangesOrNull != null )? literalRangesOrNull.IsCharLiteral( i ) : false;

				// With no literal ranges, every character counts as unquoted.
				char c = value[ i ];
				switch ( c )
				{
					// Escape all !, % and _ characters
					case SqlWildcardEscapeChar:
						// These escapes only take effect if the LIKE clause names '!' as its
						// escape character. Doubling '!' keeps a literal '!' from escaping the
						// character after it.
						sb.Append( SqlWildcardEscapeChar );
						sb.Append( SqlWildcardEscapeChar );
						break;
					case SqlMatchManyChar:
						sb.Append( SqlWildcardEscapeChar );
						sb.Append( SqlMatchManyChar );
						break;
					case SqlMatchOneChar:
						sb.Append( SqlWildcardEscapeChar );
						sb.Append( SqlMatchOneChar );
						break;

					// Escape [ and ] characters only if they are quoted
					case '[': 
					// Unquoted brackets pass through unchanged, so they keep any character-class
					// meaning the LIKE dialect gives them.
					case ']':
						if ( quoted )
							sb.Append( SqlWildcardEscapeChar );
						sb.Append( c );
						break;

					// Translate wildcards that are not quoted
					case '*':
						// A quoted '*' or '?' is appended as is; neither has a special meaning in
						// LIKE, so neither needs an escape.
						if ( quoted )
							sb.Append( c );
						else
							sb.Append( '%' );
						break;

					case '?':
						if ( quoted )
							sb.Append( c );
						else
							sb.Append( '_' );
						break;

					// Append any other character
					default:
						sb.Append( c );
						break;
				}
			}

			return sb.ToString();
		}


		/// <summary>
		/// Appends the operator, as a string, to the input string builder.
		/// </summary>
		public static void   AppendOperator( StringBuilder cmdText, Operator op )
		{
			// Each operator is appended with a trailing space so the parameter name can follow
			// directly. Only WildcardTextMatch yields "like", which is where
			// SwapWildcardsAndEscape output belongs.
			switch ( op )
			{
				case Operator.WildcardTextMatch :
					cmdText.Append( "like " );
					break;

				case Operator.Equals :
					cmdText.Append( "= " );
					break;
				case Operator.GreaterThan :
					cmdText.Append( "> " );
					break;
				case Operator.LessThan :
					cmdText.Append( "< " );
					break;
				case Operator.GreaterThanOrEquals :
					cmdText.Append( ">= " );
					break;
				case Operator.LessThanOrEquals :
					cmdText.Append( "<= " );
					break;

				// Any other operator throws rather than leaving partial SQL in cmdText.
				default:
					throw new DataAccessException( "Operator " + op.ToString() 
						+ " is not supported." );
			}
		}


        /// <summary>
        /// Appends the given field to the command text, using the given column name as well
        /// as the given value as field value.
        /// </summary>
        /// <param name="cmd">
        ///     the prepared statement 
        /// </param>
        /// <param name="cmdText">
        ///     the command text
        /// </param>
        /// <param name="fd">
        ///     the field that is used to add to the PriomaryKey.from which the column-name is taken
        /// </param>
        /// <param name="fieldValue">
        ///     the value which is added to the prepared statemetn as well as a paramter that is added
        ///     to the cmdText
        /// </param>
        public static void AddColumnAndParameter( IDbCommand cmd, StringBuilder cmdText,  string tableAlias, ClassMapper.FieldData fd, object fieldValue )
        {
            // SELECT foo.id
            cmdText.Append( tableAlias );
            cmdText.Append( '.' );
            cmdText.Append( fd.DbColumnName );
            // The output has no spaces: alias "i" and column "name" give "i.name=@name1" when no
            // @name parameter exists yet.
            cmdText.Append( "=" );

            AddParameter(cmd, cmdText, fd, fieldValue);
        }

        /// <summary>
        /// Appends the column and parameter to the command.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="cmdText"></param>
        /// <param name="tableAlias"></param>
        /// <param name="fd"></param>
        /// <param name="fieldValue"></param>
        /// <param name="comparisonOp"></param>
        public static void AddColumnAndParameterWithOperator(IDbCommand cmd, StringBuilder cmdText, string tableAlias, ClassMapper.FieldData fd, object fieldValue, string comparisonOp)
        {
            // SELECT foo.id
            cmdText.Append( tableAlias );
            cmdText.Append( '.' );
            cmdText.Append( fd.DbColumnName );
            // comparisonOp is inserted verbatim, so it must carry any spacing it needs and must be
            // a fixed operator string rather than user text.
            cmdText.Append(comparisonOp);

            AddParameter(cmd, cmdText, fd, fieldValue);
        }


        /// <summary>
        /// Appends the given field to hte command text using the given column name as well as 
        /// the <param>fieldValue</param> as the valu
        /// </summary>
        /// <param name="cmd">
        ///     the prepared statement 
        /// </param>
        /// <param name="cmdText">
        ///     the command text
        /// </param>>
        /// <param name="fd">
        ///     the field that is used to add to the PriomaryKey.from which the column-name is taken
        /// </param>
        /// <param name="fieldValues">
        ///     the list of field-values to add. they will be added as parameters concateneted with ","
        ///     and added with its colum-name and the word IN at the front enclosed in braces:
        ///     ClmnName in ( @P1,@P2, ...)
        /// </param>
        public static void AddColumnAndMultipleParameters( IDbCommand cmd, StringBuilder cmdText,  string tableAlias, ClassMapper.FieldData fd, IList fieldValues )
        {
            // SELECT foo.id
            cmdText.Append( tableAlias );
            cmdText.Append( '.' );
            cmdText.Append( fd.DbColumnName );
            cmdText.Append( " in (" );
            
            // Each value gets its own numbered parameter. For example, three values for column id
            // give "t.id in (@id1,@id2,@id3)" when no @id parameters exist yet.
            foreach( object fv in fieldValues )
            {
                AddParameter( cmd, cmdText, fd, fv );
                cmdText.Append( ',');    
            }
            // replace the last coma with the closing ) using StringBuilders Length property
            // for efficience
            cmdText.Length -= 1;
            // The length cut above drops the trailing comma before the list is closed.
            cmdText.Append( ")" );
        }


        /// <summary>
        ///   adds an unused parameter name to the prepared statement and 
        ///   inserts it with the <param>fieldValue</param> to the cmd .Paramters
        /// </summary>
        /// <param name="cmd">the prepared stetament</param>
        /// <param name="cmdText">the command text</param>
        /// <param name="fd">field data used for adding values to parameters</param>
        /// <param name="fieldValue">value of to be added</param>
        public static void AddParameter( IDbCommand cmd, StringBuilder cmdText,  ClassMapper.FieldData fd, object fieldValue)
        {
            // determine a parameter name that presently isn't used
            int i = 1;
            // Names are tried from 1 upward until one is unused, so one column can take several
            // parameters in a single command. For example, with @name1 and @name2 taken, the next
            // is @name3.
            string param = "@" + fd.DbColumnName + i;

            while ( cmd.Parameters.Contains( param ) )
            {
                param = "@" + fd.DbColumnName + (++i);
            } // end while
            
            // The name goes into the text before the parameter is added to the collection. Both
            // steps must happen for each call, or the text and the parameters get out of step.
            cmdText.Append( param );

            // add column and parameter
            IDbDataParameter p = cmd.CreateParameter();

            p.ParameterName = param;
            p.Value         = ( fieldValue == null ) ? (object)DBNull.Value : fieldValue;
            // workaround because NullableException.cs defines its own DbType although it 
            // should refer to the one defined in System.Data -> compiler chooses the first found
            if ( fd.DbType == System.Data.DbType.Object && p is System.Data.SqlClient.SqlParameter )
            {
                // For DbType.Object fields on a SqlClient parameter, the type is set to Image
                // instead of fd.DbType. All other cases take fd.DbType unchanged.
                System.Data.SqlClient.SqlParameter sqlParameter = (System.Data.SqlClient.SqlParameter)p;
                
                sqlParameter.SqlDbType = System.Data.SqlDbType.Image;
            }
            else
            {
                p.DbType = fd.DbType;
            }

            // Size is set only when the mapped field is declared as string. It is 0 for null or
            // DBNull and otherwise the string length, so the value must then be a string. Other
            // types leave Size to the provider.
            if ( fd.FieldInfo.FieldType == typeof( string ) )
            {
                if ( fieldValue == null || fieldValue == DBNull.Value )
                {
                    p.Size      = 0;
                }
                else
                {
                    p.Size      = ( (string)fieldValue ).Length;
                }
            }


            cmd.Parameters.Add( p );
        }


        /// <summary>
        ///   treats the <paramref name="fieldValue"/> as an literal used
        ///   for sql command execution prefixed with '@' and appends
        ///   it to the prepared <paramref name="cmd"/> CommandText and 
        ///   and inserts it with a mapped <paramref name="dbType"/> to the cmd .Paramters
        /// </summary>
        /// <param name="cmd">the prepared stetament</param>
        /// <param name="cmdText">the command text</param>
        /// <param name="columnName">determines the script's parameter name (a '@' preceds the given value)</param>
        /// <param name="fieldValue">value of to be added</param>
        /// <param name="dbType">the Systetypes</param>
        /// <param name="fieldType">required if <paramref name="dbType"/> is a string</param>
        public static string AddCustomParameter( IDbCommand cmd, StringBuilder cmdText, string columnName, System.Data.DbType dbType,                                                                  System.Type fieldType, object fieldValue)
        {
            // determine a parameter name that presently isn't used
            int i = 1;
            // This uses the same naming scheme as AddParameter, keyed on columnName, and the
            // chosen name is returned so the caller can refer to it again.
            string param = "@" + columnName + i;

            while ( cmd.Parameters.Contains( param ) )
            {
                param = "@" + columnName + (++i);
            } // end while
            
            cmdText.Append( param );

            // add column and parameter
            IDbDataParameter p = cmd.CreateParameter();
            p.ParameterName = param;

            p.Value         = fieldValue;

            // dbType is applied directly, with no Image special case.
            p.DbType = dbType;

            if ( fieldType == typeof( string ) )
            {
                if ( fieldValue == null || fieldValue == DBNull.Value )
                {
                    p.Size      = 0;
                }
                else
                {
                    p.Size      = ( (string)fieldValue ).Length;
                }
            }


            cmd.Parameters.Add( p );
            return param;
        }

    } // end class CommandFactoryHelper

} // end namespace
