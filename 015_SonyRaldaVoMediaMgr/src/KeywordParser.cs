/*
 * Turns keyword search text into a tree of SearchNode objects. Tokenizer splits the text, records
 * quoted spans as literal ranges, flags unquoted wildcards and rejects unbalanced quotes or
 * parentheses. Parse then walks the tokens with a stack: null marks an open parenthesis, AND and
 * OR push links that wait for a right operand, and any other token becomes a leaf that fills a
 * waiting link or joins the previous node by an implicit AND. Operators have no precedence and
 * group strictly left to right.
 */
using System;
using System.Collections;
using System.Text;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Parses keyword search text into a tree of search nodes.
	/// </summary>
	public class KeywordParser
	{		
		public SearchNode Parse(string text)
		{
      return Parse(text, null);
		}

		/// <summary>
		/// With a non-null propType each keyword becomes a PropertyLeafNode matching that property;
		/// with null it becomes a TextLeafNode.
		/// </summary>
		public SearchNode Parse(string text, PropertyType propType)
		{ 
			try
			{
				IList tokenList = this.Tokenizer(text);
				Stack stack = new Stack();
				
				foreach (StringToken newStringToken in tokenList)
				{
					string newToken = newStringToken.Value;

					// Only an unquoted parenthesis groups; a quoted one such as "(" carries a
					// literal range at index 0 and falls through to become a keyword.
					if (string.Compare(newToken, "(") == 0 && !newStringToken.LiteralRanges.IsCharLiteral(0)) 
					{
						// The null sentinel makes the first node inside the group start fresh
						// instead of joining what came before it.
						stack.Push(null);    
					}
					else if (string.Compare(newToken, ")") == 0 && !newStringToken.LiteralRanges.IsCharLiteral(0)) 
					{
						// The group has already merged into one node, e.g. "(a OR b)" leaves
						// [null, OR(a,b)]; an empty "()" pops the sentinel here and the next Pop
						// throws.
						SearchNode topOfStack = (SearchNode)stack.Pop();

						if (topOfStack is LinkNode) 
						{
							LinkNode link = (LinkNode)topOfStack;
							if (link.leftNode == null || link.rightNode == null)
							{
								throw new MediaMgrException("Parens cannot enclose half a predicate");
							}
						}
						
						stack.Pop();	// Skip nulls on stack
						
						if (stack.Count == 0 || stack.Peek() == null ) 
						{
							stack.Push(topOfStack);
						}
						else if (stack.Peek() is LinkNode && ((LinkNode)stack.Peek()).rightNode == null) 
						{
							LinkNode linkNode = (LinkNode) stack.Pop();
							linkNode.rightNode = topOfStack;
							stack.Push(linkNode);  
						}
						else
						{
							LinkNode andNode = new LinkNode();
							andNode.leftNode = (SearchNode)stack.Pop();
							andNode.linkOperator = LinkOperator.AND;
							andNode.rightNode= topOfStack;
							stack.Push(andNode);   
						}
					} 
					else if (string.Compare(newToken, "AND", true) == 0 && !newStringToken.LiteralRanges.IsSubStringLiteral(0, 2)) 
					{
						// AND MUST CONSUME RIGHT NODE
						LinkNode valueNode = new LinkNode();
						// The previous complete node becomes the left side; an AND at the very
						// start finds an empty stack, so the Pop throws and is reported as bad
						// keyword text.
						valueNode.linkOperator = LinkOperator.AND;
						// An operator before it with no right side, as in "a OR AND b", is rejected.
						valueNode.leftNode = PopWhole(stack);
						// The link waits on the stack with a null rightNode until the next leaf or
						// group fills it.
						stack.Push(valueNode);
					}
					else if (string.Compare(newToken, "OR", true) == 0 && !newStringToken.LiteralRanges.IsSubStringLiteral(0, 1)) 
					{
						// OR MUST CONSUME RIGHT NODE
						LinkNode valueNode = new LinkNode();
						// As with AND, the preceding node becomes the left operand, so "a AND b OR
						// c" yields OR(AND(a,b),c).
						valueNode.linkOperator = LinkOperator.OR;
						// An operator before it with no right side, as in "a AND OR b", is rejected.
						valueNode.leftNode = PopWhole(stack);
						stack.Push(valueNode);
					}
					else 
					{
						LeafNode leaf = null;

            if( propType != null )
            {
              // Searching in a specific column....
              PropertyLeafNode propLeaf = new PropertyLeafNode();
              propLeaf.PropertyType = propType;
              propLeaf.Operator = Operator.WildcardTextMatch;
              propLeaf.LiteralRanges = newStringToken.LiteralRanges;
              // '-' only allowed as first token character....
              if( newToken.Length >= 1 && newToken[0] == '-' && !newStringToken.LiteralRanges.IsCharLiteral(0) )
              {
                // '-' means Do NOT search for this token...
                propLeaf.NegateSearch = true;
                // E.g. -"dog" gives the value dog with NegateSearch set, and its quoted range
                // [1,3] moves to [0,2].
                newToken = newToken.Substring(1);
                propLeaf.LiteralRanges.AddOffsetToAllRanges(-1);
              }
              // A '+' is dropped without effect, and it is checked after '-', so "-+cat" becomes a
              // negated search for cat.
              if( newToken.Length >= 1 && newToken[0] == '+' && !newStringToken.LiteralRanges.IsCharLiteral(0) )
              {
                // Skip the plus...
                newToken = newToken.Substring(1);
                propLeaf.LiteralRanges.AddOffsetToAllRanges(-1);
              }
              if( newStringToken.ContainsWildcards )
              {
                propLeaf.PropertyValue = newToken;
              }
              else
              {
                // Without unquoted wildcards the token is wrapped, e.g. dog becomes *dog*, and the
                // ranges move right by one for the added leading '*'.
                propLeaf.PropertyValue = "*" + newToken + "*";
                propLeaf.LiteralRanges.AddOffsetToAllRanges(+1);
              }

              leaf = propLeaf;
            }
            else
            { 
              // General keywords search....
              TextLeafNode textLeaf = new TextLeafNode();
              textLeaf.Operator = Operator.WildcardTextMatch;
              textLeaf.LiteralRanges = newStringToken.LiteralRanges;
              // '-' only allowed as first token character....
              if( newToken.Length >= 1 && newToken[0] == '-' && !newStringToken.LiteralRanges.IsCharLiteral(0) )
              {
                // '-' means Do NOT search for this token...
                textLeaf.NegateSearch = true;
                newToken = newToken.Substring(1);
                textLeaf.LiteralRanges.AddOffsetToAllRanges(-1);
              }
              if( newToken.Length >= 1 && newToken[0] == '+' && !newStringToken.LiteralRanges.IsCharLiteral(0) )
              {
                // Skip the plus...
                newToken = newToken.Substring(1);
                textLeaf.LiteralRanges.AddOffsetToAllRanges(-1);
              }
              if( newStringToken.ContainsWildcards )
              {
                textLeaf.Value = newToken;
              }
              else
              {
                textLeaf.Value = "*" + newToken + "*";
                textLeaf.LiteralRanges.AddOffsetToAllRanges(+1);
              }
              leaf = textLeaf;
            }

						// Placement: an empty stack or a group sentinel starts a new expression, a
						// waiting link takes the leaf as its right side, otherwise the two are
						// joined by an implicit AND; e.g. "cat OR dog fish" gives
						// AND(OR(cat,dog),fish).
						if (stack.Count == 0 || stack.Peek() == null) 
						{
							stack.Push(leaf);
						}
						else if (stack.Peek() is LinkNode && 
							((LinkNode)stack.Peek()).rightNode == null) 
						{
							LinkNode linkNode = (LinkNode)stack.Pop();
							linkNode.rightNode = leaf;
							stack.Push(linkNode);
						}
						else 
						{
							LinkNode andNode = new LinkNode();
							andNode.leftNode = (SearchNode)stack.Pop();
							andNode.rightNode= leaf;
							andNode.linkOperator = LinkOperator.AND;
							stack.Push(andNode);
						}
					}
				} // end foreach
				
				// Only the top of the stack is returned. Empty text leaves the stack empty, so the
				// Pop throws and surfaces as MediaMgrException; a trailing AND or OR leaves a link
				// with no right side, which is rejected.
				return PopWhole(stack);
			}
			catch (InvalidOperationException e) 
			{
				throw new MediaMgrException("Bad keyword text - expression stack invalid op.", e); 
			}
		}

		/// <summary>
		/// Pops the top node; a link still waiting for its right operand is rejected.
		/// </summary>
		private static SearchNode PopWhole(Stack stack)
		{
			SearchNode node = (SearchNode) stack.Pop();
			if (node is LinkNode && ((LinkNode)node).rightNode == null)
			{
				throw new MediaMgrException("Operator has no right operand");
			}
			return node;
		}
		
		/// <summary>
		/// Splits on unquoted spaces and parentheses; quotes do not end a token, so ab"cd"ef yields
		/// one token abcdef with literal range [2,3]. Characters inside quotes, including spaces,
		/// parentheses and '*', are copied as plain text.
		/// </summary>
		private IList Tokenizer(string text) 
		{
			// Simple algorithm - ignore other parens with in literals
			int parenCount = 0;
			bool inQuote = false;
			char quoteChar = ' ';

			IList tokenList = new ArrayList();
			StringToken currentToken = new StringToken();

			for (int index = 0; index < text.Length; index++) 
			{
				char newChar = text[index];

				if (newChar == '"' || newChar == '\'') 
				{
					// Is this an escaped quote?
					if (index + 1 < text.Length && text[index + 1] == newChar) 
					{ 
						// A doubled quote, inside or outside quotes, yields one quote character,
						// e.g. it''s gives it's; outside quotes that character is not marked
						// literal.
						index++;  // skip the next double quote
						currentToken.Append(newChar);
					}
					else if (inQuote) 
					{
						if (quoteChar == newChar)
						{
							currentToken.EndLiteral();
							inQuote = false;
						}
						else 
						{
							currentToken.Append(newChar);
						}
					} 
					else 
					{
						currentToken.StartLiteral();
						inQuote = true;
						quoteChar = newChar;
					}
				}
				else if (inQuote) 
				{
					currentToken.Append(newChar);
				}
				else if (newChar == '(') 
				{
					// parenCount tracks depth so a ')' before its '(' fails at once, and any
					// imbalance left at the end is reported after the loop.
					parenCount++;
					this.AddTokenToList(ref currentToken, tokenList);
					tokenList.Add(new StringToken("("));
				}
				else if (newChar == ')') 
				{
					parenCount--;
					if (parenCount < 0) 
					{
						throw new MediaMgrException("Invalid paren order");
					}
					this.AddTokenToList(ref currentToken, tokenList);
					tokenList.Add(new StringToken(")"));	
				}
        // If the input text is [ or ], make sure they are escaped.
        else if (newChar == '[' || newChar == ']')
        {
          // Each bracket becomes a one-character literal range inside the current token without
          // splitting it.
          currentToken.StartLiteral();
          currentToken.Append(newChar);
          currentToken.EndLiteral();
        }
				else if (newChar == ' ') 
				{
					// Only the space character separates tokens; tabs and other whitespace stay in
					// the token, and repeated spaces add nothing because empty tokens are dropped.
					this.AddTokenToList(ref currentToken, tokenList);
				}
				else 
				{
					if( newChar == '*' || newChar == '?' )
					{
						// Set only for an unquoted '*' or '?', which then stops Parse from
						// wrapping the keyword in '*'.
						currentToken.ContainsWildcards = true;
					}

					currentToken.Append(newChar);
				}
			} // end for

			this.AddTokenToList(ref currentToken, tokenList);

			if (inQuote) 
			{
				throw new MediaMgrException("Unbalanced quotes");
			}
			if (parenCount != 0) 
			{
				throw new MediaMgrException("Unbalanced parens");
			}
			return tokenList;
		}
		
		private void AddTokenToList(ref StringToken currentToken, IList tokenList) 
		{
			if (currentToken.Value.Length > 0) 
			{
				tokenList.Add(currentToken);
			}
			currentToken = new StringToken();
		}


		private class StringToken
		{
			public StringToken()
			{
			}

			public StringToken(string token)
			{
				m_finalValue = token;
			}

			private StringBuilder m_sb = new StringBuilder();
			private int m_startIndex = -1;
			private string m_finalValue;
			private LiteralRanges m_literalRanges;

			private bool m_containsWildcards;
			public bool ContainsWildcards
			{
				get
				{
					return m_containsWildcards;
				}
				set
				{
					m_containsWildcards = value;
				}
			}

			/// <summary>
			/// The value is cached on first read, so characters appended afterwards are not seen;
			/// AddTokenToList reads it only once the token is finished.
			/// </summary>
			public string Value
			{
				get
				{
					if( m_finalValue == null )
					{
						m_finalValue = m_sb.ToString();
					}
					return m_finalValue;
				}
			}

			public void Append(char ch)
			{
				m_sb.Append(ch);
			}

			public void Append(string s)
			{
				m_sb.Append(s);
			}

			public void StartLiteral()
			{
				if( m_startIndex != -1 )
				{
					throw new MediaMgrException("Cannot call StartLiteral twice without calling EndLiteral inbetween.");
				}

				m_startIndex = m_sb.Length;
			}

			public void EndLiteral()
			{
				if( m_startIndex == -1 )
				{
					throw new MediaMgrException("Cannot call EndLiteral without a matching StartLiteral.");
				}

				this.LiteralRanges.AddRange(m_startIndex, m_sb.Length - 1);
				m_startIndex = -1;
			}

			public LiteralRanges LiteralRanges
			{
				get
				{
					if( m_literalRanges == null )
					{
						m_literalRanges = new LiteralRanges();
					}

					return m_literalRanges;
				}
			}
		} // class StringToken
	} // class KeywordParser
}
