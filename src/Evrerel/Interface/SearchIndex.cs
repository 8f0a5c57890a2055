/*
 * Indexes SearchItem texts in a lowercase character trie and answers three kinds of fuzzy query,
 * each by walking the whole trie depth first. Items are queued by AddItem and only enter the trie
 * when UpdateIndex runs, which every query method calls first, so a newly added item becomes
 * searchable at the next query. IndexItem attaches each item to the node that ends each of its
 * words, with a multiplier of 100 for the display name and 1 for each search text. FindMinDiff
 * scores by weighted edit distance, FindMaxSubstring by the longest shared run of characters, and
 * FindExactSubsting by whole-query containment. Each keeps the best score per item and returns
 * items grouped highest score first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel.Interface
{
	public class SearchIndex
	{
		/// <summary>
		/// Sentinel whose own character is never compared; every word starts at its first child.
		/// </summary>
		private TrieNode root;
		/// <summary>
		/// Maps the node that ends a word to every item indexed under that word; a node inside a
		/// word appears here only if it also ends another word.
		/// </summary>
		private Dictionary<TrieNode, HashSet<PrioritySearchItem>> wordInfo;
		private static SearchIndex _instance;
		/// <summary>
		/// Walking cursor of addWord, kept as a field, so it is shared by all calls on this
		/// instance.
		/// </summary>
		private TrieNode curtrie;
		/// <summary>
		/// Items waiting to be indexed; UpdateIndex(int) locks on this queue, while AddItem and the
		/// parameterless UpdateIndex do not.
		/// </summary>
		private Queue<SearchItem> searchItemsToAdd;
		/// <summary>
		/// Each indexed item mapped to the order number it got when dequeued; used both to drop
		/// items queued twice and to break score ties in FindExactSubsting.
		/// </summary>
		private Dictionary<SearchItem, int> indexedItems;

		public SearchIndex()
		{
			root = new TrieNode();
			wordInfo = new Dictionary<TrieNode, HashSet<PrioritySearchItem>>();
			searchItemsToAdd = new Queue<SearchItem>();
			indexedItems = new Dictionary<SearchItem, int>();
		}

		public static SearchIndex Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new SearchIndex();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Walks from the root, reusing or appending one node per character, and returns the node
		/// for the last character, so equal words share one end node and their items collect in one
		/// wordInfo set.
		/// </summary>
		private TrieNode addWord(string word)
		{
			if (string.IsNullOrEmpty(word))
			{
				return null;
			}
			curtrie = root;
			var length = word.Length;
			for (var i = 0; i < length; i++)
			{
				curtrie = curtrie.addChild(word[i]);
			}
			return curtrie;
		}

		public void AddItem(SearchItem item)
		{
			searchItemsToAdd.Enqueue(item);
		}

		public void UpdateIndex()
		{
			if (searchItemsToAdd.Count == 0) // do not take critical section
			{
				return;
			}
			UpdateIndexAll();
		}

		/// <summary>
		/// Indexes at most maxItems queued entries per call, so a large backlog can be spread over
		/// several calls; queued duplicates count toward the limit even though they are dropped.
		/// With maxItems of 0 or less and a nonempty queue, nothing is indexed.
		/// </summary>
		public void UpdateIndex(int maxItems)
		{
			lock (searchItemsToAdd)
			{
				if (searchItemsToAdd.Count == 0)
				{
					return;
				}
				if (searchItemsToAdd.Count > maxItems)
				{
					UpdateIndexPartial(maxItems);
				}
				else
				{
					UpdateIndexAll();
				}
			}
		}

		/// <summary>
		/// Drains the whole queue; an item already in indexedItems is dropped, so queuing the same
		/// item twice indexes it once. Items that IndexItem rejects as not selectable or not
		/// searchable still get an order number.
		/// </summary>
		private void UpdateIndexAll()
		{ 
			while (searchItemsToAdd.Count > 0)
			{
				var searchItem = searchItemsToAdd.Dequeue();
				if (!indexedItems.ContainsKey(searchItem))
				{
					IndexItem(searchItem);
					indexedItems.Add(searchItem, counter++);
				}
			}
		}

		private void UpdateIndexPartial(int maxItems)
		{
			var counterToMax = 0;
			while (searchItemsToAdd.Count > 0 && counterToMax < maxItems)
			{
				var searchItem = searchItemsToAdd.Dequeue();
				if (!indexedItems.ContainsKey(searchItem))
				{
					IndexItem(searchItem);
					indexedItems.Add(searchItem, counter++);
				}
				counterToMax++;
			}
		}

		/// <summary>
		/// Static, so order numbers keep rising across every SearchIndex instance; only their
		/// relative order matters to SearchItemComparison.
		/// </summary>
		private static int counter = 0;



		/// <summary>
		/// Orders two items by when they were indexed, earlier first; the dictionary indexer throws
		/// KeyNotFoundException for an item that never passed through UpdateIndex, such as one
		/// given straight to IndexItem.
		/// </summary>
		public int SearchItemComparison(SearchItem x, SearchItem y)
		{
			return indexedItems[x].CompareTo(indexedItems[y]);
		}

		/// <summary>
		/// Scratch fields reused by IndexItem across calls.
		/// </summary>
		private HashSet<PrioritySearchItem> listToAdd = null;
		private TrieNode resultNode = null;

		public void IndexItem(SearchItem item)
		{
			// Skipped items are never added to the trie, so no query can return them.
			if (!item.isSelectable || !item.isSearchable)
			{
				return;
			}

			resultNode = null;

			if (!string.IsNullOrEmpty(item.displayName))
			{
				resultNode = addWord(item.displayName.ToLowerInvariant());
				if (!wordInfo.TryGetValue(resultNode, out listToAdd))
				{
					listToAdd = new HashSet<PrioritySearchItem>();
					wordInfo[resultNode] = listToAdd;
				}
                // The display name weighs 100 times a search text; only FindExactSubsting reads
                // this multiplier.
                listToAdd.Add(new PrioritySearchItem(100, item));
			}
		    listToAdd = null;
		    resultNode = null;
            var count = item.searchTexts.Count;
			for (var i = 0; i < count; i++)
			{
				// Empty texts are skipped because addWord would return null, and a null dictionary
				// key throws.
				if (string.IsNullOrEmpty(item.searchTexts[i])) continue;
				resultNode = addWord(item.searchTexts[i].ToLowerInvariant());
				if (!wordInfo.TryGetValue(resultNode, out listToAdd))
				{
					listToAdd = new HashSet<PrioritySearchItem>();
					wordInfo[resultNode] = listToAdd;
				}
                listToAdd.Add(new PrioritySearchItem(1, item));
			}

		}

		/// <summary>
		/// Pairs an item with its weight; equality compares the item by reference plus the
		/// multiplier, so an item whose display name equals one of its search texts is stored twice
		/// in that node's set, while a repeated search text adds nothing.
		/// </summary>
		private struct PrioritySearchItem : IEquatable<PrioritySearchItem>
		{
			public int Multiplier;
			public SearchItem Item;

			public PrioritySearchItem(int multiplier, SearchItem item)
			{
				Multiplier = multiplier;
				Item = item;
			}

			public bool Equals(PrioritySearchItem other)
			{
				return ReferenceEquals(Item, other.Item) && Multiplier == other.Multiplier;
			}

			public override bool Equals(object obj)
			{
				return obj is PrioritySearchItem && Equals((PrioritySearchItem) obj);
			}

			public override int GetHashCode()
			{
				return Item.GetHashCode() ^ Multiplier.GetHashCode();
			}
		}

		/// <summary>
		/// Per-path state of FindExactSubsting: how many query characters the path currently
		/// matches, whether the whole query has been seen, and whether the current match began at
		/// the start of the word or after whitespace.
		/// </summary>
		private struct ExactMatchInfo
		{
			public bool hasMatched;
			public int currentMatchIndex;
			public bool previousWhiteSpace;
			public bool startedFromWhiteSpace;
		}

		/// <summary>
		/// Per-path state of FindMaxSubstring: depth of the current node, which is also its matrix
		/// row, and the longest shared run found on the path so far, -1 before any character
		/// matches.
		/// </summary>
		private struct MaxSubsringMatchInfo
		{
			public int best;
			public int deep;
		}

		/// <summary>
		/// Computes, one row per depth, the weighted edit distance between the query and each trie
		/// path, reusing row d for every node at depth d because the depth-first walk leaves the
		/// parent's row at d-1. Each item gets the best 1/(1+distance) over its words, the list is
		/// filled highest score first, and the smallest distance of any word reached is returned,
		/// or 100000 when none is reached.
		/// </summary>
		public float FindMinDiff(string word, ref List<SearchItem> resultList)
		{
			resultList.Clear();
			if (string.IsNullOrEmpty(word))
			{
				return 0f;
			}

			UpdateIndex();

			word = word.ToLowerInvariant();

			Dictionary<SearchItem, float> result = new Dictionary<SearchItem, float>(500);
			SortedDictionary<float, HashSet<SearchItem>> resultInverted = new SortedDictionary<float, HashSet<SearchItem>>(
				new DescendingComparer<float>());
			HashSet<PrioritySearchItem> wordMatches = null;
			HashSet<SearchItem> resultInvertedSublist = null;
			int threshold = 0;
			int resultsCount = 0;

			var nodeStack = new Stack<TrieNode>();
			var lettersStack = new Stack<int>();
			var matrix = new List<float[]>();

			var m = word.Length;
			var matrixMinimum = 100000f;
			TrieNode matrixMinimumNode = null;
			// A step down the trie (an extra word character) costs 4, a step along the query (a
			// query character the word lacks) costs 4, and a mismatched pair on the diagonal costs
			// 5, so a substitution is cheaper than a delete plus an insert.
			var moveCost = 4f;
			var removeCost = 4f;
			var insertCost = 5f;

			matrix.Add(new float[m + 1]);
			for (var i = 0; i <= m; i++)
			{
				// Row 0 is the empty prefix: matching the first i query characters against nothing
				// costs 4 each.
				matrix[0][i] = i*moveCost;
			}
			var currentMatrixIndex = 1;
			TrieNode currentNode = root.getChild();
			// The null sentinel on nodeStack, paired with row 0 on lettersStack, ends the walk
			// once every pending sibling has been visited.
			nodeStack.Push(null);
			lettersStack.Push(0);
			var run = true;

			// custom array initialisation
			matrix.Add(new float[m + 1]);
			while (run)
			{
				// Example for query "ab": node 'a' at depth 1 gives row [4, 0, 4], and its child
				// 'b' gives [8, 4, 0], so a word "ab" has distance 0.
				matrix[currentMatrixIndex][0] = matrix[currentMatrixIndex - 1][0] + removeCost;

				var curChar = currentNode.getCharacter();

				// Columns 1 to m follow from column 0 and the row above.
				for (var i = 0; i < m; i++)
				{
					if (word[i] == curChar)
					{
						matrix[currentMatrixIndex][i + 1] = matrix[currentMatrixIndex - 1][i];
					}
					else
					{
						matrix[currentMatrixIndex][i + 1] = Math.Min(matrix[currentMatrixIndex - 1][i + 1] + removeCost,
							Math.Min(matrix[currentMatrixIndex - 1][i] + insertCost,
								matrix[currentMatrixIndex][i] + moveCost));
					}
				}

				if (wordInfo.TryGetValue(currentNode, out wordMatches))
				{
					foreach (var priorityItem in wordMatches)
					{
						var item = priorityItem.Item;
						float prevFoundMatch = 0f;
						// This node's row, last column: the whole query against the word ending
						// here. A distance of 0 scores 1, and a distance of 4 scores 0.2.
						var foundMatch = 1/(1f + matrix[currentMatrixIndex][m]);
						if (foundMatch > threshold)
						{
							if (result.TryGetValue(item, out prevFoundMatch))
							{

								if (prevFoundMatch < foundMatch)
								{
									result[item] = foundMatch;
									resultInverted[prevFoundMatch].Remove(item);
									if (!resultInverted.TryGetValue(foundMatch, out resultInvertedSublist))
									{
										resultInvertedSublist = new HashSet<SearchItem>();
										resultInverted[foundMatch] = resultInvertedSublist;
									}
									resultInvertedSublist.Add(item);

								}
							}
							else
							{
								result[item] = foundMatch;
								if (!resultInverted.TryGetValue(foundMatch, out resultInvertedSublist))
								{
									resultInvertedSublist = new HashSet<SearchItem>();
									resultInverted[foundMatch] = resultInvertedSublist;
								}
								resultInvertedSublist.Add(item);
								resultsCount++;
							}
						}
					}
				}

				// matrixMinimum tightens only at word-ending nodes and never loosens, so what gets
				// pruned below depends on which words the walk reached first; items scored before
				// it tightened keep their scores.
				if (wordInfo.ContainsKey(currentNode) && matrix[currentMatrixIndex][m] < matrixMinimum)
				{
					matrixMinimum = matrix[currentMatrixIndex][m];
					matrixMinimumNode = currentNode;
				}

				// No cell in a row is smaller than the smallest cell of the row above, so this row
				// minimum bounds the distance of every word below this node.
				var minInLevel = 100000f;
				for (var i = 0; i <= m; i++)
				{
					if (matrix[currentMatrixIndex][i] < minInLevel)
					{
						minInLevel = matrix[currentMatrixIndex][i];
					}
				}

				TrieNode child;
				TrieNode sibling;
				// A subtree is entered only while its bound is within 1 of the best distance
				// found; since costs are 4 and 5, a best of 4 still lets a row minimum of 5
				// through.
				if (minInLevel <= matrixMinimum + 1)
				{
					child = currentNode.getChild();
					sibling = currentNode.getSibling();
				}
				else
				{
					// too bad solution: the subtree is skipped, its siblings are not
					child = null;
					sibling = currentNode.getSibling();
				}

				// With both links, the sibling is saved with this node's row index so it later
				// overwrites the same row from the same parent row.
				if (child != null && sibling != null)
				{
					nodeStack.Push(sibling);
					lettersStack.Push(currentMatrixIndex);
					currentNode = child;
					currentMatrixIndex++;
					if (currentMatrixIndex >= matrix.Count)
					{
						matrix.Add(new float[m + 1]);
					}
				}
				else if (child == null && sibling == null)
				{
					// A leaf with no sibling resumes the most recently saved sibling at its saved
					// depth.
					currentNode = nodeStack.Pop();
					currentMatrixIndex = lettersStack.Pop();
				}
				else if (child != null)
				{
					currentNode = child;
					currentMatrixIndex++;
					if (currentMatrixIndex >= matrix.Count)
					{
						matrix.Add(new float[m + 1]);
					}
				}
				else
				{
					// i.e. sibling != null
					currentNode = sibling;
				}

				if (currentNode == null)
				{
					run = false;
				}
			}

			// Keys come out highest score first through DescendingComparer; items tied on one
			// score follow HashSet order.
			foreach (var key in resultInverted.Keys)
			{
				resultList.AddRange(resultInverted[key]);
			}
			return matrixMinimum;
		}

		/// <summary>
		/// Negates CompareTo so SortedDictionary keys enumerate from largest to smallest.
		/// </summary>
		private class DescendingComparer<T> : IComparer<T> where T : IComparable<T>
		{
			public int Compare(T x, T y)
			{
				return -x.CompareTo(y);
			}
		}

		/// <summary>
		/// First-child, next-sibling trie node: children form a linked list kept in insertion order
		/// and searched linearly.
		/// </summary>
		private class TrieNode
		{

			private char character;
			private TrieNode child;
			private TrieNode sibling;

			public TrieNode()
			{
				child = null;
				sibling = null;
			}

			public TrieNode(char aCharacter, string aPrefix)
			{
				character = aCharacter;
				child = null;
				sibling = null;
			}

			public TrieNode(char aCharacter)
			{
				character = aCharacter;
				child = null;
				sibling = null;
			}

			public TrieNode getChild()
			{
				return child;
			}

			public TrieNode getChild(char character)
			{
				if (child == null)
				{
					return null;
				}

				for (var node = getChild(); node != null; node = node.getSibling())
				{
					if (node.getCharacter() == character)
					{
						return node;
					}
				}

				return null;

			}

			public TrieNode getSibling()
			{
				return sibling;
			}

			public void setSibling(TrieNode s)
			{
				sibling = s;
			}

			public char getCharacter()
			{
				return character;
			}

			/// <summary>
			/// Returns the existing child with this character or appends a new one at the end of
			/// the sibling list; the loop stops at the last sibling so that node can still be
			/// compared and then extended.
			/// </summary>
			public TrieNode addChild(char aCharacter)
			{
				if (child == null)
				{
					child = new TrieNode(aCharacter);
				}
				else
				{
					var curNode = this.getChild();
					while (curNode.getSibling() != null)
					{
					    if (curNode.getCharacter() == aCharacter)
					    {
					        return curNode;
					    }
						curNode = curNode.getSibling();
					}
					if (curNode.getCharacter() == aCharacter)
					{
						return curNode;
					}
					curNode.setSibling(new TrieNode(aCharacter));
					return curNode.getSibling();
				}
				return child;
			}
		}

		/// <summary>
		/// Runs the single-word search for each word and keeps only the first item each returned,
		/// grouped by that word's returned score; resultList ends with at most one item, taken from
		/// the highest score.
		/// </summary>
		public void FindMaxSubstring(IEnumerable<string> words, ref List<SearchItem> resultList)
		{
			resultList.Clear();
			SortedDictionary<float, HashSet<SearchItem>> resultInverted = new SortedDictionary<float, HashSet<SearchItem>>(
				new DescendingComparer<float>());
			List<SearchItem> finded = new List<SearchItem>();
			HashSet<SearchItem> resultInvertedSublist = null;
			foreach (var word in words)
			{
				// The inner call clears finded itself, so one list is reused across words.
				var res = FindMaxSubstring(word, ref finded);
				if (finded.Count > 0)
				{
					var firstFinded = finded[0];
					if (!resultInverted.TryGetValue(res, out resultInvertedSublist))
					{
						resultInvertedSublist = new HashSet<SearchItem>();
						resultInverted[res] = resultInvertedSublist;
					}
					resultInvertedSublist.Add(firstFinded);
				}
			}
			if (resultInverted.Keys.Count > 0)
			{
				var key = resultInverted.Keys.First();
				if (resultInverted[key].Count > 0)
				{
					resultList.Add(resultInverted[key].First());
				}
			}
		}

		/// <summary>
		/// Finds, for every word in the trie, the longest run of characters it shares with the
		/// query, and returns the top score, or 0 when no word shares a character. Row d of matrix
		/// holds, per query position, the length of the common run ending at depth d on the current
		/// path.
		/// </summary>
		public float FindMaxSubstring(string word, ref List<SearchItem> resultList)
		{
			resultList.Clear();
			if (string.IsNullOrEmpty(word))
			{
				return 0f;
			}

			UpdateIndex();

			word = word.ToLowerInvariant();


			Dictionary<SearchItem, float> result = new Dictionary<SearchItem, float>(500);
			SortedDictionary<float, HashSet<SearchItem>> resultInverted = new SortedDictionary<float, HashSet<SearchItem>>(
				new DescendingComparer<float>());
			HashSet<PrioritySearchItem> wordMatches = null;
			HashSet<SearchItem> resultInvertedSublist = null;
			float threshold = 0;
			int resultsCount = 0;


			var nodeStack = new Stack<TrieNode>(200);
			var infoStack = new Stack<MaxSubsringMatchInfo>(200);
			var matrix = new List<int[]>();
			var m = word.Length;
			matrix.Add(new int[m]);
			for (var i = 0; i < m; i++)
			{
				matrix[0][i] = 0;
			}
			TrieNode currentNode = root.getChild();
			nodeStack.Push(null);
			MaxSubsringMatchInfo info = new MaxSubsringMatchInfo()
			{
				deep = 1,
				best = -1
			};
			infoStack.Push(info);
			var run = true;

			// custom array initialisation
			matrix.Add(new int[m]);
			while (run)
			{
				// The top of infoStack holds the current node's state; each entry beneath it is
				// the state that the matching sibling on nodeStack resumes with.
				info = infoStack.Peek();
				matrix[info.deep][0] = 0;

				var curChar = currentNode.getCharacter();
				for (var i = 0; i < m; i++)
				{
					if (word[i] == curChar)
					{
						if (i > 0)
						{
							// Extends the run that ended one character earlier in both strings;
							// rows are reused across branches as in FindMinDiff.
							matrix[info.deep][i] = matrix[info.deep - 1][i - 1] + 1;
						}
						else
						{
							matrix[info.deep][i] = 1;
						}
						if (matrix[info.deep][i] > info.best)
						{
							info.best = matrix[info.deep][i];
						}
					}
					else
					{
						matrix[info.deep][i] = 0;
					}
				}

				if (wordInfo.TryGetValue(currentNode, out wordMatches))
				{
					foreach (var priorityItem in wordMatches)
					{
					    var item = priorityItem.Item;
						float prevFoundMatch = 0f;
						// Example: query "cat" against a word "cart" ending at depth 4 shares
						// "ca", giving 2*100 + 1/max(4,3) = 200.25; the fraction only breaks ties
						// toward words no longer than the query. With best still -1 the score is
						// negative and fails the threshold of 0.
						var foundMatch = info.best*100f + 1f/Mathf.Max(info.deep, m);
						if (foundMatch > threshold)
						{
							if (result.TryGetValue(item, out prevFoundMatch))
							{
								if (prevFoundMatch < foundMatch)
								{
									result[item] = foundMatch;
									resultInverted[prevFoundMatch].Remove(item);
									if (!resultInverted.TryGetValue(foundMatch, out resultInvertedSublist))
									{
										resultInvertedSublist = new HashSet<SearchItem>();
										resultInverted[foundMatch] = resultInvertedSublist;
									}
									resultInvertedSublist.Add(item);

								}
							}
							else
							{
								result[item] = foundMatch;
								if (!resultInverted.TryGetValue(foundMatch, out resultInvertedSublist))
								{
									resultInvertedSublist = new HashSet<SearchItem>();
									resultInverted[foundMatch] = resultInvertedSublist;
								}
								resultInvertedSublist.Add(item);
								resultsCount++;
							}
						}
					}
				}

				TrieNode child;
				TrieNode sibling;

				child = currentNode.getChild();
				sibling = currentNode.getSibling();


				if (child != null && sibling != null)
				{
					// Pushing and then replacing the top leaves the pre-update state below for the
					// sibling and puts the child's deeper state, carrying this node's best, on
					// top.
					nodeStack.Push(sibling);
					infoStack.Push(info);
					currentNode = child;
					info.deep++;
					if (info.deep >= matrix.Count)
					{
						matrix.Add(new int[m]);
					}
					infoStack.Pop();
					infoStack.Push(info);
				}
				else if (child == null && sibling == null)
				{
					// Dropping the leaf's entry exposes the saved state of the sibling being
					// resumed.
					currentNode = nodeStack.Pop();
					info = infoStack.Pop();
				}
				else if (child != null)
				{
					currentNode = child;
					info.deep++;
					if (info.deep >= matrix.Count)
					{
						matrix.Add(new int[m]);
					}
					infoStack.Pop();
					infoStack.Push(info);
				}
				else
				{
					// i.e. sibling != null
					currentNode = sibling;
				}

				if (currentNode == null)
				{
					run = false;
				}
			}

			foreach (var resultKey in resultInverted.Keys)
			{
				resultList.AddRange(resultInverted[resultKey]);
			}
			var globalThreshold = 0f;
			// Under DescendingComparer the first key is the highest score.
			if (resultInverted.Keys.Count > 0)
			{
				globalThreshold = resultInverted.Keys.First();
			}
			return globalThreshold;
		}

	    /// <summary>
	    /// Collects items whose words contain the lowercased query as a contiguous run, scores
	    /// them, and fills result highest score first, ordering tied items by indexing order. The
	    /// match state travels down each path in infoStack the same way as in FindMaxSubstring.
	    /// </summary>
	    public void FindExactSubsting(string word, ref List<SearchItem> result)
		{
			result.Clear();
			if (string.IsNullOrEmpty(word))
			{
				return;
			}

			UpdateIndex();

			word = word.ToLowerInvariant();
			var m = word.Length;

			Dictionary<SearchItem, int> foundResults = new Dictionary<SearchItem, int>(500);
			SortedDictionary<int, HashSet<SearchItem>> foundResultInverted = new SortedDictionary<int, HashSet<SearchItem>>(
				new DescendingComparer<int>());
			var nodeStack = new Stack<TrieNode>(200);
			var infoStack = new Stack<ExactMatchInfo>(200);

            TrieNode currentNode = root.getChild();
			nodeStack.Push(null);
			var currentInfo = new ExactMatchInfo()
			{
				hasMatched = false,
				currentMatchIndex = 0,
				previousWhiteSpace = true,
				startedFromWhiteSpace = false
			};
			infoStack.Push(currentInfo);
			var run = true;
			HashSet<PrioritySearchItem> currentWordMatches = null;
			HashSet<SearchItem> currentFoundResultsInverted = null;
			var threshold = 0;
			var bestNodeMatch = 0;
			var addedResults = 0;
			SearchItem item = null;
			while (run)
			{
				currentInfo = infoStack.Peek();
				if (currentInfo.currentMatchIndex == 0)
				{
					// A match that begins here starts at a word boundary when the previous
					// character on the path was whitespace or there was none.
					currentInfo.startedFromWhiteSpace = currentInfo.previousWhiteSpace;
				}
				// After a mismatch the match goes on from the longest end of the characters read so
				// far that begins the query, so query "ab" is found in "aab".
				if (!currentInfo.hasMatched && word[currentInfo.currentMatchIndex] == currentNode.getCharacter())
				{
					// Once the whole query is matched the flag stays set for every deeper node on
					// this path, so longer words containing the match are found too, and word is
					// no longer indexed past its end.
					if (currentInfo.currentMatchIndex == m - 1)
					{
						currentInfo.hasMatched = true;
					}
					currentInfo.currentMatchIndex++;
				}
				else if (!currentInfo.hasMatched)
				{
					var read = word.Substring(0, currentInfo.currentMatchIndex) + currentNode.getCharacter();
					var tail = currentInfo.currentMatchIndex;
					while (tail > 0 && !read.EndsWith(word.Substring(0, tail), StringComparison.Ordinal)) tail--;
					currentInfo.currentMatchIndex = tail;
					// The kept tail lies inside the matched query prefix, so the character just
					// before it in read is the path character before the new match start.
					currentInfo.startedFromWhiteSpace = tail > 0 && Char.IsWhiteSpace(read[read.Length - tail - 1]);
				}
				if (currentInfo.hasMatched && wordInfo.TryGetValue(currentNode, out currentWordMatches))
				{
					// Example: a display name (multiplier 100) matched at a word start scores
					// Priority + 10000*100, while a search text matched mid-word scores Priority +
					// 1000.
					bestNodeMatch = 1000;
					if (currentInfo.startedFromWhiteSpace)
					{
						bestNodeMatch *= 10;
					}
					foreach (var priorityItem in currentWordMatches)
					{
					    item = priorityItem.Item;

						var previousFoundResult = 0;
						var resPriorityItem = item.Priority + bestNodeMatch*priorityItem.Multiplier;
						if (resPriorityItem > threshold)
						{
							if (foundResults.TryGetValue(item, out previousFoundResult))
							{
								if (previousFoundResult < resPriorityItem)
								{
									foundResults[item] = resPriorityItem;
									foundResultInverted[previousFoundResult].Remove(item);
									if (!foundResultInverted.TryGetValue(resPriorityItem, out currentFoundResultsInverted))
									{
										currentFoundResultsInverted = new HashSet<SearchItem>();
										foundResultInverted[resPriorityItem] = currentFoundResultsInverted;
									}
									currentFoundResultsInverted.Add(item);

								}
							}
							else
							{
								foundResults[item] = resPriorityItem;
								if (!foundResultInverted.TryGetValue(resPriorityItem, out currentFoundResultsInverted))
								{
									currentFoundResultsInverted = new HashSet<SearchItem>();
									foundResultInverted[resPriorityItem] = currentFoundResultsInverted;
								}
								currentFoundResultsInverted.Add(item);
								addedResults++;
							}
						}

					}

				}

				TrieNode child = currentNode.getChild();
				TrieNode sibling = currentNode.getSibling();

				if (child != null && sibling != null)
				{
					nodeStack.Push(sibling);
					infoStack.Push(currentInfo);
					// The child's previous character is this node's character.
					currentInfo.previousWhiteSpace = currentNode == root || Char.IsWhiteSpace(currentNode.getCharacter());
					currentNode = child;
					infoStack.Pop();
					infoStack.Push(currentInfo);
				}
				else if (child == null && sibling == null)
				{
					currentNode = nodeStack.Pop();
					currentInfo = infoStack.Pop();
				}
				else if (child != null)
				{
					currentInfo.previousWhiteSpace = currentNode == root || Char.IsWhiteSpace(currentNode.getCharacter());
					currentNode = child;
					infoStack.Pop();
					infoStack.Push(currentInfo);
				}
				else // i.e. sibling != null
				{
					currentNode = sibling;
				}

				if (currentNode == null)
				{
					run = false;
				}
			}
			foreach (var key in foundResultInverted.Keys)
			{
				// Tied items share one key, so they are sorted by the order in which they were
				// indexed.
				if (foundResultInverted[key].Count > 1)
				{
					var itemPathsResultsInverted = foundResultInverted[key].ToArray();
					Array.Sort(itemPathsResultsInverted, SearchItemComparison);
					result.AddRange(itemPathsResultsInverted);
				}
				else
				{
					result.AddRange(foundResultInverted[key]);
                }
			}
		}
	}

}
