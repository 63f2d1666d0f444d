using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Models.Tests
{
    public class CMapTests
    {
        [Fact]
        public void LoadReadsMapsAndLinkedFiles()
        {
            // Every test edits or adds files under this folder, so each one starts from a fresh
            // copy of the test data.
            var dir = TestData.Copy();
            var cmap = new CMap();

            // Load returns the number of maps read. Linked files named in the header come back as
            // paths in the cmap's own folder.
            Assert.Equal(2, cmap.Load(Path.Combine(dir, "ref.cmap"), true));

            var map = cmap.MapsDictionary[1];
            Assert.Equal(10000, map.Length);
            // The label positions of map 1 are checked in file order.
            Assert.Equal(new[] { 1000.0, 3000.0, 6000.0, 8000.0 }, map.ImmutableLabels.Select(l => l.RelPosition));
            Assert.All(map.MutableLabels, l => Assert.Equal(1, l.MapId));
            Assert.Equal(1, cmap.ChannelCount);
            Assert.Equal(new[] { Path.Combine(dir, "ann.bed") }, cmap.BedFiles);
            // The bed chromosome entry maps chrX to map id 2. BEDMap.Load takes the same kind of
            // name-to-id dictionary.
            Assert.Equal(2, cmap.BedChromMapEntries["chrX"]);
            Assert.Equal(new[] { Path.Combine(dir, "variants.smap") }, cmap.SMapFiles);
            Assert.Equal(Path.Combine(dir, "cn.txt"), cmap.CNFile);
            Assert.Equal(Path.Combine(dir, "aneuploidy.txt"), cmap.AneuploidyFile);
        }

        [Fact]
        public void HeaderEditsAddLinksAndColour()
        {
            var file = Path.Combine(TestData.Copy(), "ref.cmap");
            var cmap = new CMap();

            // ann.bed is already linked in ref.cmap, and the Single checks below show that
            // appending it again adds no duplicate line.
            cmap.AppendRefBedEntries(new List<string> { "ann.bed", "other.bed" }, file);
            CMap.UpdateOrInsertColorEntry(file, "255,0,0,128");
            // The second colour call replaces the first. Only one Color line remains, and the
            // reload reads the later value.
            CMap.UpdateOrInsertColorEntry(file, "0,0,255,128");

            var lines = File.ReadAllLines(file);
            Assert.Single(lines, l => l == "# Bed File:\tother.bed");
            Assert.Single(lines, l => l == "# Bed File:\tann.bed");
            // Link lines go above the "#h CMapId" column header.
            Assert.True(System.Array.IndexOf(lines, "# Bed File:\tother.bed") < System.Array.FindIndex(lines, l => l.StartsWith("#h CMapId")));
            var reloaded = new CMap();
            Assert.Equal(2, reloaded.Load(file));
            Assert.Equal("0,0,255,128", reloaded.color);
            Assert.Single(lines, l => l.Contains("Color"));

            // Returns true once the matching link line has been removed.
            Assert.True(CMap.CleanRefBedEntries(file, "other.bed"));
            Assert.DoesNotContain("# Bed File:\tother.bed", File.ReadAllLines(file));

            cmap.AppendRefAneuploidyEntry("aneuploidy.txt", file);
            Assert.Single(File.ReadAllLines(file), l => l == "# Aneuploidy File:\taneuploidy.txt");
        }

        [Fact]
        public void SplitKeepsTheChosenMaps()
        {
            var dir = TestData.Copy();
            var cmap = new CMap();
            cmap.Load(Path.Combine(dir, "ref.cmap"));

            // Only map 2 is kept. The output is named after the xmap with "_r" for the reference
            // side.
            var split = CMap.SplitCmap(cmap, Path.Combine(dir, "aln.xmap"), new List<long> { 2 }, QueryReferenceType.Reference);

            Assert.Equal(Path.Combine(dir, "aln_r.cmap"), split);
            var part = new CMap();
            Assert.Equal(1, part.Load(split));
            Assert.Equal(3, part.MapsDictionary[2].ImmutableLabels.Count);
        }

        [Fact]
        public void ConvertedCmapAlignsEachMapWithItself()
        {
            var dir = TestData.Copy();

            // The result is written next to the cmap as "<name>_temp.xmap". Each of its maps is
            // aligned with itself, so every hit pairs a label with the same label id.
            var xmapFile = CMap.ConvertCmapToXmap(Path.Combine(dir, "qry.cmap"));

            Assert.Equal(Path.Combine(dir, "qry_temp.xmap"), xmapFile);
            var empty = Path.Combine(dir, "empty.cmap");
            // A cmap with header lines only still gets a per-map xmap file name back.
            File.WriteAllLines(empty, File.ReadAllLines(Path.Combine(dir, "qry.cmap")).Where(l => l.StartsWith("#")));
            Assert.EndsWith("empty_temp_contig.xmap", CMap.ConvertCmapToXmapPerMap(empty));
            var xmap = new XMap();
            Assert.Equal(3, xmap.Load(xmapFile));
            var qry = new CMap();
            qry.Load(xmap.QryCmapFile);
            var reference = new CMap();
            reference.Load(xmap.RefCmapFile);
            var matches = XMap.FindHitPairs(qry, reference, xmap.MatchGroups);
            Assert.Equal(new long[] { 11, 12, 13 }, matches.Select(m => m.RefMapId));
            Assert.All(matches, m => Assert.Equal(m.QryLabelId, m.RefLabelId));
        }

        [Fact]
        public void ExpiredProtectedAndMissingFilesLoadNothing()
        {
            var dir = TestData.Copy();
            var expired = Path.Combine(dir, "expired.cmap");
            // A past expiration line makes Load return 0 and set Expired instead of reading maps.
            File.WriteAllLines(expired, new[] { "# Expiration:\t2001-01-01" }.Concat(File.ReadAllLines(Path.Combine(dir, "ref.cmap"))));
            var cmap = new CMap();
            Assert.Equal(0, cmap.Load(expired));
            Assert.True(cmap.Expired);

            var isProtected = Path.Combine(dir, "protected.cmap");
            // A non-text file loads nothing and is flagged Encrypted. The header editors below
            // leave it unchanged byte for byte.
            var bytes = new byte[] { 0x03, 0x91, 0x22, 0x0a, 0x7f };
            File.WriteAllBytes(isProtected, bytes);
            var protectedCmap = new CMap();
            Assert.Equal(0, protectedCmap.Load(isProtected));
            Assert.True(protectedCmap.Encrypted);
            CMap.UpdateOrInsertColorEntry(isProtected, "1,2,3,4");
            protectedCmap.AppendRefBedEntries(new List<string> { "ann.bed" }, isProtected);
            Assert.Equal(bytes, File.ReadAllBytes(isProtected));

            Assert.Equal(0, new CMap().Load(Path.Combine(dir, "missing.cmap")));
            // Cleaning a missing file returns false and does not create it.
            Assert.False(CMap.CleanRefCNEntry(Path.Combine(dir, "missing.cmap"), "cn.txt"));
            Assert.False(File.Exists(Path.Combine(dir, "missing.cmap")));
        }
    }
}
