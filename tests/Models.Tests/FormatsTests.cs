using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Models.Tests
{
    public class FormatsTests
    {
        [Fact]
        public void SmapLoadSkipsComplexCallsAndNumbersEachType()
        {
            var smap = new SVMap();

            // Complex calls are skipped, so 2 rows load. Index counts within each type, so both
            // calls are "1".
            Assert.Equal(2, smap.Load(Path.Combine(TestData.Copy(), "variants.smap")));

            Assert.Equal(new[] { "insertion", "deletion" }, smap.SVModels.Select(sv => sv.Type));
            Assert.Equal(new[] { "1", "1" }, smap.SVModels.Select(sv => sv.Index));
            // Label indices of the first call: query 2 to 4, reference 2 to 3.
            Assert.Equal(new[] { 2, 4, 2, 3 }, new[] { smap.SVModels[0].QryStartIdx, smap.SVModels[0].QryEndIdx, smap.SVModels[0].RefStartIdx, smap.SVModels[0].RefEndIdx });
        }

        [Fact]
        public void BedLoadMapsNamedChromosomesAndDropsShortRegions()
        {
            var bed = new BEDMap();

            // The dictionary gives chrX the map id 2. Regions that are too short are dropped,
            // which leaves 2 rows.
            Assert.Equal(2, bed.Load(Path.Combine(TestData.Copy(), "ann.bed"), new Dictionary<string, long> { { "chrX", 2 } }));

            Assert.Equal(new[] { "geneA", "geneB" }, bed.BedModels.Select(b => b.Name));
            Assert.Equal(new long[] { 1, 2 }, bed.BedModels.Select(b => b.ChromId));
        }

        [Fact]
        public void CopyNumberLoadSkipsMaskedRows()
        {
            var cn = new CopyNumberMap();

            // Masked rows are skipped, so map 2 keeps an entry but holds no values.
            Assert.Equal(2, cn.Load(Path.Combine(TestData.Copy(), "cn.txt")));

            Assert.Equal(new[] { 2.0f, 2.5f }, cn.CopyNumbers[1].Select(c => c.Value));
            Assert.Empty(cn.CopyNumbers[2]);
        }

        [Fact]
        public void AneuploidyLoadReadsOneCallPerChromosome()
        {
            var aneuploidy = new AneuploidyMap();

            Assert.Equal(2, aneuploidy.Load(Path.Combine(TestData.Copy(), "aneuploidy.txt")));

            Assert.Equal("gain", aneuploidy.AneuploidyModels[1].AneuploidyType);
            // ZValue is a float, so it is compared with 0.1f rather than the double 0.1.
            Assert.Equal(0.1f, aneuploidy.AneuploidyModels[2].ZValue);
        }

        [Fact]
        public void DotDecimalsReadTheSameUnderACommaCulture()
        {
            var dir = TestData.Copy();
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as the decimal separator. The parsers must still read the files'
            // dot decimals, so the thread culture is switched here and restored in finally for
            // later tests on this thread.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var xmap = new XMap();
                // 5f is the threshold that XMapTests uses to load only the first two groups.
                xmap.Load(Path.Combine(dir, "aln.xmap"), 5f);
                Assert.Equal(new[] { 500.0, 7500.0, 1000.0, 8000.0, 8000.0 }, new[] { xmap.MatchGroups[0].QryStartPos, xmap.MatchGroups[0].QryEndPos, xmap.MatchGroups[0].RefStartPos, xmap.MatchGroups[0].RefEndPos, xmap.MatchGroups[0].QryLen });
                var smap = new SVMap();
                smap.Load(Path.Combine(dir, "variants.smap"));
                Assert.Equal(new[] { 2500.0, 5500.0, 3000.0, 6000.0 }, new[] { smap.SVModels[0].QryStartPos, smap.SVModels[0].QryEndPos, smap.SVModels[0].RefStartPos, smap.SVModels[0].RefEndPos });
                var cmap = new CMap();
                cmap.Load(Path.Combine(dir, "ref.cmap"));
                Assert.Equal(10000, cmap.MapsDictionary[1].Length);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AgpKeyLoadsAndAgpSaves()
        {
            var dir = TestData.Copy();
            var key = new AGPKeyMap();
            // This loader returns 0 on success and -1 for a missing file, not a row count.
            Assert.Equal(0, key.Load(Path.Combine(dir, "agp_key.txt")));
            Assert.Equal("chrX", key.AGPKeyModels["2"].ComponentIdName);
            Assert.Equal(-1, new AGPKeyMap().Load(Path.Combine(dir, "missing.txt")));

            var agp = Path.Combine(dir, "out.agp");
            AGPModel.Save(new List<AGPModel>
            {
                new AGPModel { ObjectName = "chr1", ObjectStart = 1, ObjectEnd = 8000, PartNumber = 1, ComponentType = 'W', ComponentId_GapLength = "11", ComponentStart_GapType = "1", ComponentEnd_Linkage = "8000", Orientation_LinkageEvidence = "+" },
                new AGPModel { ObjectName = "chr1", ObjectStart = 8001, ObjectEnd = 8100, PartNumber = 2, ComponentType = 'N', ComponentId_GapLength = "100", ComponentStart_GapType = "scaffold", ComponentEnd_Linkage = "yes", Orientation_LinkageEvidence = "map", OverlapObjStart = "3", OverlapObjEnd = "9" },
            }, agp);

            var lines = File.ReadAllLines(agp);
            // The version line comes first. The last two rows leave out the overlap columns.
            Assert.Equal("##agp-version\t2.0", lines[0]);
            Assert.Equal(new[] { "chr1\t1\t8000\t1\tW\t11\t1\t8000\t+", "chr1\t8001\t8100\t2\tN\t100\tscaffold\tyes\tmap" }, lines.Skip(lines.Length - 2));
            // The overlap values appear only in the "_agp_log.txt" companion file, as its last two
            // columns.
            Assert.Equal("chr1\t8001\t8100\t2\tN\t100\tscaffold\tyes\tmap\t3\t9", File.ReadAllLines(Path.Combine(dir, "out_agp_log.txt")).Last());
        }
    }
}
