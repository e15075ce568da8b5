/*
 * Provides four helpers that each add one value to a filter array of a
 * RemoteCatalogService.VideoQuery. Every helper creates a one-element array when the field is null
 * and returns without changes when the value is already present. Otherwise it assigns a new array,
 * one element longer, with the value appended. Because the field gets a new array, any reference
 * to the old array held elsewhere keeps the old contents.
 */
namespace ZalnoNia
{
    class QueryHelpers
    {
        /// <summary>
        /// For IncludeActors [3,7], adding 7 changes nothing and adding 9 gives [3,7,9].
        /// </summary>
        public static void AddIncludeActors(RemoteCatalogService.VideoQuery query, long actor_id)
	    {
		    if(query.IncludeActors == null)
		    {
			    query.IncludeActors = new long[1];
			    query.IncludeActors[0] = actor_id;
			    return;
		    }
		    // A linear scan is used for duplicates, so each call costs time in proportion to the
		    // current array length.
		    for(int i = 0; i < query.IncludeActors.Length; i++)
		    {
			    if(query.IncludeActors[i] == actor_id) { return; }
		    }
		    long[] include_actors = new long[query.IncludeActors.Length + 1];
		    int j=0;
		    for(; j < query.IncludeActors.Length; j++)
		    {
			    include_actors[j] = query.IncludeActors[j];
		    }
		    // After the copy loop, j equals the old length, which is the index of the one new
		    // slot.
		    include_actors[j] = actor_id;
		    query.IncludeActors = include_actors;
	    }

	    /// <summary>
	    /// Works the same way as AddIncludeActors, on IncludeArchives.
	    /// </summary>
	    public static void AddIncludeArchives(RemoteCatalogService.VideoQuery query, long archive_id)
	    {
		    if(query.IncludeArchives == null)
		    {
			    query.IncludeArchives = new long[1];
			    query.IncludeArchives[0] = archive_id;
			    return;
		    }
		    for(int i = 0; i < query.IncludeArchives.Length; i++)
		    {
			    if(query.IncludeArchives[i] == archive_id) { return; }
		    }
		    long[] include_archives = new long[query.IncludeArchives.Length + 1];
		    int j=0;
		    for(; j < query.IncludeArchives.Length; j++)
		    {
			    include_archives[j] = query.IncludeArchives[j];
		    }
		    include_archives[j] = archive_id;
		    query.IncludeArchives = include_archives;
	    }

	    /// <summary>
	    /// Keywords are compared with string ==, which is ordinal and case-sensitive, so "Cat" and
	    /// "cat" are both kept. A null keyword can be stored and is then treated as a duplicate of
	    /// a later null.
	    /// </summary>
	    public static void AddIncludeKeyword(RemoteCatalogService.VideoQuery query, string keyword)
	    {
		    if(query.IncludeKeywords == null)
		    {
			    query.IncludeKeywords = new string[1];
			    query.IncludeKeywords[0] = keyword;
			    return;
		    }
		    for(int i = 0; i < query.IncludeKeywords.Length; i++)
		    {
			    if(query.IncludeKeywords[i] == keyword) { return; }
		    }
		    string[] include_keywords = new string[query.IncludeKeywords.Length + 1];
		    int j=0;
		    for(; j < query.IncludeKeywords.Length; j++)
		    {
			    include_keywords[j] = query.IncludeKeywords[j];
		    }
		    include_keywords[j] = keyword;
		    query.IncludeKeywords = include_keywords;
	    }

        /// <summary>
        /// Works the same way on ExcludeKeywords only, and IncludeKeywords is not checked, so the
        /// same keyword can end up in both arrays.
        /// </summary>
        public static void AddExcludeKeyword(RemoteCatalogService.VideoQuery query, string keyword)
        {
            if (query.ExcludeKeywords == null)
            {
                query.ExcludeKeywords = new string[1];
                query.ExcludeKeywords[0] = keyword;
                return;
            }
            for (int i = 0; i < query.ExcludeKeywords.Length; i++)
            {
                if (query.ExcludeKeywords[i] == keyword) { return; }
            }
            string[] exclude_keywords = new string[query.ExcludeKeywords.Length + 1];
            int j = 0;
            for (; j < query.ExcludeKeywords.Length; j++)
            {
                exclude_keywords[j] = query.ExcludeKeywords[j];
            }
            exclude_keywords[j] = keyword;
            query.ExcludeKeywords = exclude_keywords;
        }
    }
}
