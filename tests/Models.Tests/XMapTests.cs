using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Models.Tests
{
    public class XMapTests
    {
        [Fact]
        public void LoadKeepsConfidentFirstPairsAndResolvesLinkedFiles()
        {
            var dir = TestData.Copy();
            var xmap = new XMap();

            // With 5f, 2 of the file's 4 groups load. With 0f and true, all 4 load.
            Assert.Equal(2, xmap.Load(Path.Combine(dir, "aln.xmap"), 5f));

            Assert.Equal(new long[] { 1, 2 }, xmap.MatchGroups.Select(mg => mg.XMapId));
            Assert.Equal(Path.Combine(dir, "ref.cmap"), xmap.RefCmapFile);
            Assert.Equal(Path.Combine(dir, "qry.cmap"), xmap.QryCmapFile);
            Assert.Equal(new[] { Path.Combine(dir, "variants.smap") }, xmap.SMapFiles);
            var first = xmap.MatchGroups[0];
            Assert.Equal(8000, first.QryLen);
            Assert.Equal(10000, first.RefLen);
            Assert.Equal(1, first.LabelChannel);
            // Each pair is (reference label, query label), so query label 3 is left unmatched.
            Assert.Equal("(1,1)(2,2)(3,4)(4,5)", first.Alignment);
            // "-" entries store query positions ascending.
            Assert.Equal(1000, xmap.MatchGroups[1].QryStartPos);

            Assert.Equal(4, new XMap().Load(Path.Combine(dir, "aln.xmap"), 0f, true));

            // A missing relative path keeps its folders, taken from the alignment file's folder.
            var sub = Directory.CreateDirectory(Path.Combine(dir, "sub")).FullName;
            File.WriteAllText(Path.Combine(sub, "aln.xmap"), File.ReadAllText(Path.Combine(dir, "aln.xmap")).Replace("\tref.cmap", "\t../ref.cmap"));
            var moved = new XMap();
            moved.Load(Path.Combine(sub, "aln.xmap"));
            Assert.Equal(Path.Combine(dir, "ref.cmap"), moved.RefCmapFile);
        }

        [Fact]
        public void FilterByAnchorAndRegion()
        {
            var xmap = new XMap();
            xmap.Load(Path.Combine(TestData.Copy(), "aln.xmap"), 0f, true);

            // Each call returns only the groups that pass the given filter values. Changing the
            // first argument from 0 to 26 leaves group 4 alone.
            Assert.Equal(new long[] { 1, 4 }, xmap.FilterMatchgroups(0, 0, 5000, 1).Select(mg => mg.XMapId));
            Assert.Equal(new long[] { 4 }, xmap.FilterMatchgroups(26, 0, 5000, 1).Select(mg => mg.XMapId));
            // An explicit id list returns just group 2.
            Assert.Equal(new long[] { 2 }, xmap.FilterMatchgroups(0, 0, 5000, 0, new List<long> { 2 }).Select(mg => mg.XMapId));
            // A group spanning the whole window passes both overloads.
            Assert.Equal(new long[] { 1, 4 }, xmap.FilterMatchgroups(0, 2000, 2500, 1).Select(mg => mg.XMapId));
            Assert.Equal(new long[] { 1, 4 }, xmap.FilterMatchgroups(xmap.UnFilteredMatchGroups, 0, 2000, 2500, 1).Select(mg => mg.XMapId));
        }

        [Fact]
        public void SwapQueryAndAnchor()
        {
            var xmap = new XMap();
            xmap.Load(Path.Combine(TestData.Copy(), "aln.xmap"), 5f);
            var refFile = xmap.RefCmapFile;

            // true swaps ids, positions and the linked cmap files. false swaps them back and
            // restores RefCmapFile.
            var swapped = xmap.SwapQryAnchor(true, xmap.MatchGroups);

            Assert.Equal(11, swapped[0].RefMapId);
            Assert.Equal(1, swapped[0].QryMapId);
            Assert.Equal(500, swapped[0].RefStartPos);
            Assert.Equal(1000, swapped[0].QryStartPos);
            // HitEnum is rewritten from the new reference's side.
            Assert.Equal("2M1D2M", swapped[0].HitEnum);
            Assert.Equal(refFile, xmap.QryCmapFile);

            xmap.SwapQryAnchor(false, swapped);
            Assert.Equal(refFile, xmap.RefCmapFile);
        }

        [Fact]
        public void WriteXmapReadsBackAndSingleContigIsExtracted()
        {
            var dir = TestData.Copy();
            var xmap = new XMap();
            xmap.Load(Path.Combine(dir, "aln.xmap"), 0f, true);
            var written = Path.Combine(dir, "written.xmap");

            xmap.WriteXmap(written);

            var reread = new XMap();
            Assert.Equal(4, reread.Load(written, 0f, true));
            // A write-then-read round trip gives identical xmap lines for all 4 groups and keeps
            // the reference cmap link.
            Assert.Equal(xmap.UnFilteredMatchGroups.Select(mg => mg.ToXmapLine()), reread.UnFilteredMatchGroups.Select(mg => mg.ToXmapLine()));
            Assert.Equal(Path.Combine(dir, "ref.cmap"), reread.RefCmapFile);

            var single = new XMap();
            single.Load(written, 0f, true);
            single.UnFilteredMatchGroups.RemoveAll(mg => mg.RefMapId != 2);
            var contig = Path.Combine(dir, "single.xmap");
            single.WriteXmap(contig);
            // With only one reference contig left, extraction writes "Analyst_contig<id>.xmap".
            // When the file has several contigs, the input path is returned unchanged.
            var extracted = new XMap().ExtractSingleContigN(contig);
            Assert.Equal(Path.Combine(dir, "Analyst_contig2.xmap"), extracted);
            Assert.Equal(1, new XMap().Load(extracted));
            Assert.Equal(written, new XMap().ExtractSingleContigN(written));
        }

        [Fact]
        public void FindHitPairsWalksHitEnumOverLabels()
        {
            var dir = TestData.Copy();
            var xmap = new XMap();
            xmap.Load(Path.Combine(dir, "aln.xmap"), 5f);
            var qry = new CMap();
            qry.Load(xmap.QryCmapFile, true);
            var reference = new CMap();
            reference.Load(xmap.RefCmapFile);

            var matches = XMap.FindHitPairs(qry, reference, xmap.MatchGroups);

            // The 7 pairs are 4 from the forward group and 3 from the reverse group.
            Assert.Equal(7, matches.Count);
            var forward = xmap.MatchGroups[0].Matches;
            Assert.Equal(new long[] { 1, 2, 3, 4 }, forward.Select(m => m.RefLabelId));
            Assert.Equal(new long[] { 1, 2, 4, 5 }, forward.Select(m => m.QryLabelId));
            Assert.Equal(new[] { 3000.0, 2500.0 }, new[] { forward[1].RefLabelPosition, forward[1].QryLabelPosition });
            var reverse = xmap.MatchGroups[1].Matches;
            Assert.Equal(new long[] { 1, 2, 3 }, reverse.Select(m => m.RefLabelId));
            // The reverse group pairs ascending reference labels with descending query labels.
            Assert.Equal(new long[] { 3, 2, 1 }, reverse.Select(m => m.QryLabelId));
            Assert.Equal(new[] { 1000.0, 500.0 }, new[] { xmap.MatchGroups[1].MatchPositions[2].QryPosition, xmap.MatchGroups[1].MatchPositions[0].RefPosition });

            var qryMap = qry.MapsDictionary[11];
            Assert.Equal(new[] { "M", "M", "I", "M", "M" }, qryMap.ImmutableLabels.Select(l => l.MatchType));
            Assert.Equal("I", qryMap.LabelsByPosition[4000].MatchType);
            Assert.Equal("I", qryMap.MutableLabels[2].MatchType);

            var all = new XMap();
            all.Load(Path.Combine(dir, "aln.xmap"), 0f, true);
            // Group 4 alone remarks map 11. Its first two labels stay M, and the rest become N in
            // every view, as do unmatched reference labels.
            XMap.FindHitPairs(qry, reference, all.MatchGroups.Where(mg => mg.XMapId == 4));
            Assert.Equal(new[] { "M", "M", "N", "N", "N" }, qryMap.ImmutableLabels.Select(l => l.MatchType));
            Assert.Equal("N", qryMap.LabelsByPosition[4000].MatchType);
            Assert.Equal("N", qryMap.MutableLabels[2].MatchType);
            Assert.Equal("N", reference.MapsDictionary[2].ImmutableLabels[0].MatchType);
        }

        [Fact]
        public void ExpiredProtectedAndMissingFilesLoadNothing()
        {
            var dir = TestData.Copy();
            var expired = Path.Combine(dir, "expired.xmap");
            File.WriteAllLines(expired, new[] { "# Expiration:\t2001-01-01" }.Concat(File.ReadAllLines(Path.Combine(dir, "aln.xmap"))));
            var xmap = new XMap();
            // A past expiration line loads no groups and sets Expired.
            Assert.Equal(0, xmap.Load(expired));
            Assert.True(xmap.Expired);

            var isProtected = Path.Combine(dir, "protected.xmap");
            // A non-text file loads nothing, is flagged Encrypted, and is left unchanged on disk.
            File.WriteAllBytes(isProtected, new byte[] { 0x17, 0x80, 0x41, 0x0a });
            var protectedXmap = new XMap();
            Assert.Equal(0, protectedXmap.Load(isProtected));
            Assert.True(protectedXmap.Encrypted);
            Assert.Equal(new byte[] { 0x17, 0x80, 0x41, 0x0a }, File.ReadAllBytes(isProtected));

            Assert.Equal(0, new XMap().Load(Path.Combine(dir, "missing.xmap")));
        }
    }
}
