/*
 * Builds a small SwUserIndex of four PBX users and checks its full-text search. Each query term
 * must begin some word of a name, number, location or group, and all terms must hit the same user.
 * Hits come back in name order a page at a time through a VlvCursor. It also checks the equality
 * terminator, which asks for a whole word, the diacritics setting, and how removals and updates
 * change hits and pull the cursor back into range.
 */
using pelvovo.idx;
using pelvovo.pbx;
using pelvovo.pbx.com.pelvovo.www;
using Xunit;

namespace pelvovo.Tests
{
  // The full-text index of the PBX users that the PBX search queries a page at a time.
  public class UserIndexTests
  {
    /// <summary>
    /// Users need an Upper to be built, and one wrapper serves the whole class.
    /// </summary>
    private static readonly Upper upper = (Upper)new PbxWrapperCreator().create(new RecordingPbxGui());

    private static IUser NewUser(string cn, string dn, string e164, string loc, params string[] groups)
    {
      pelvovo.pbx.com.pelvovo.www.Group[] g = System.Array.ConvertAll(groups, name => new pelvovo.pbx.com.pelvovo.www.Group { group = name, active = true });
      // The guid is "g-" plus cn and h323 is cn in lower case, so a user rebuilt from cn alone, as
      // the removals do, has the same guid.
      return new User(new UserInfo { cn = cn, dn = dn, guid = "g-" + cn, e164 = e164, h323 = cn.ToLowerInvariant(), loc = loc, groups = g }, upper);
    }

    private static string[] Names(object[] page)
    {
      return page == null ? null : System.Array.ConvertAll(page, o => ((IUser)o).name);
    }

    private static SwUserIndex Index()
    {
      SwUserIndex index = new SwUserIndex();
      index.AddOrUpdate(NewUser("Müller", "Jörg Müller", "201", "Berlin", "Sales"));
      index.AddOrUpdate(NewUser("Mueller", "Anna Mueller", "202", "Munich"));
      index.AddOrUpdate(NewUser("Muster", "Max Muster", "203", "Berlin", "Support"));
      index.AddOrUpdate(NewUser("Berger", "Bernd Berger", "204", "Hamburg", "Sales"));
      return index;
    }

    [Fact]
    public void EveryTermFindsTheWordsItBeginsInNamesNumbersLocationsAndGroups()
    {
      SwUserIndex index = Index();
      VlvCursor cursor = null;

      // With the default settings "mu" leaves out "Müller", because ü and u differ there.
      Assert.Equal(new[] { "Mueller", "Muster" }, Names(index.FtIndexQueryVlv('\0', new[] { "mu" }, 10, ref cursor)));
      Assert.Equal(new[] { "Berger", "Müller" }, Names(index.FtIndexQueryVlv('\0', new[] { "sales" }, 10, ref cursor)));
      // Terms are ANDed: "berlin" alone matches two users, and "max" narrows that to one.
      Assert.Equal(new[] { "Muster" }, Names(index.FtIndexQueryVlv('\0', new[] { "berlin", "max" }, 10, ref cursor)));
      Assert.Equal(new[] { "Berger" }, Names(index.FtIndexQueryVlv('\0', new[] { "204" }, 10, ref cursor)));
      Assert.Null(index.FtIndexQueryVlv('\0', new[] { "berlin", "anna" }, 10, ref cursor));
      // A query without hits returns null and sets the total of the cursor to zero.
      Assert.Equal(0, cursor.entriesTotal);

      // The removed user drops out, and the user re-added with a new location now shows up under
      // "berlin".
      index.Remove(NewUser("Muster", null, null, null));
      index.AddOrUpdate(NewUser("Mueller", "Anna Mueller", "202", "Berlin"));
      Assert.Equal(new[] { "Mueller", "Müller" }, Names(index.FtIndexQueryVlv('\0', new[] { "berlin" }, 10, ref cursor)));
    }

    [Fact]
    public void TheEqualityTerminatorAsksForTheWholeWordAndDiacriticsCountAsConfigured()
    {
      SwUserIndex index = Index();
      VlvCursor cursor = null;
      // With '=' as terminator, "mu=" asks for a word equal to "mu", which no user has, while
      // "muster=" matches only the whole word.
      Assert.Null(index.FtIndexQueryVlv('=', new[] { "mu=" }, 10, ref cursor));
      Assert.Equal(new[] { "Muster" }, Names(index.FtIndexQueryVlv('=', new[] { "muster=" }, 10, ref cursor)));
      Assert.Equal("muster", index.TrimEqualityTerminator("muster"));

      index.Configure(false, '=');
      Assert.Equal('=', index.configuredEqualityTerminator);
      // Once '=' is configured it is cut out, and the trailing space after it stays.
      Assert.Equal("muster ", index.TrimEqualityTerminator("muster= "));
      // Traced: with diacritics kept apart, "mü" finds only "Müller". After Configure(true, '=')
      // it also finds "Mueller" and "Muster", and "JORG" finds "Jörg", so case is ignored too.
      Assert.Equal(new[] { "Müller" }, Names(index.FtIndexQueryVlv('=', new[] { "mü" }, 10, ref cursor)));

      index.Configure(true, '=');
      Assert.Equal(new[] { "Mueller", "Müller", "Muster" }, Names(index.FtIndexQueryVlv('=', new[] { "mü" }, 10, ref cursor)));
      Assert.Equal(new[] { "Müller" }, Names(index.FtIndexQueryVlv('=', new[] { "JORG" }, 10, ref cursor)));
    }

    [Fact]
    public void TheCursorPagesThroughTheHits()
    {
      SwUserIndex index = Index();
      VlvCursor cursor = null;

      // The term "2" begins all four numbers, 201 to 204. With a page size of 2 the first page
      // holds the first two names, the cursor spans 0 to 1 of 4, and only paging down is possible.
      Assert.Equal(new[] { "Berger", "Mueller" }, Names(index.FtIndexQueryVlv('\0', new[] { "2" }, 2, ref cursor)));
      Assert.Equal(new[] { 0, 1, 4 }, new[] { cursor.cursorHead, cursor.cursorLast, cursor.entriesTotal });
      Assert.True(cursor.HasMore());
      Assert.False(cursor.HasPrevious());

      cursor.PageDown();
      // A null term list repeats the last query of the cursor at its new position.
      Assert.Equal(new[] { "Müller", "Muster" }, Names(index.FtIndexQueryVlv('\0', null, 2, ref cursor)));
      Assert.False(cursor.HasMore());
      Assert.True(cursor.HasPrevious());
      // Paging down from the last page leaves the head at 2.
      cursor.PageDown();
      Assert.Equal(2, cursor.cursorHead);

      index.Remove(NewUser("Muster", null, null, null));
      index.Remove(NewUser("Müller", null, null, null));
      // After two removals only two hits remain, so a head at 2 is past the end, and the re-query
      // pulls it back to 0.
      Assert.Equal(new[] { "Berger", "Mueller" }, Names(index.FtIndexQueryVlv('\0', null, 2, ref cursor)));
      Assert.Equal(0, cursor.cursorHead);

      cursor.PageUp();
      // PageUp on the first page keeps the head at 0.
      Assert.Equal(0, cursor.cursorHead);
    }
  }
}
