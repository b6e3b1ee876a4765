using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using eCDFObjects.SqlData;
using Xunit;

namespace eCDFObjects.Tests
{
    public class MakeFileTests
    {
        private static readonly XNamespace ns = Generation.Ns;

        [Fact]
        public void WholeFileInFileMode()
        {
            using (Databases db = new Databases())
            {
                Comptabilite.Remplir(db, 2024);
                Generation gen = new Generation(db);
                string[] errors = gen.Errors();
                File.Copy(gen.Dest, "/tmp/out.xml", true);
                File.WriteAllText("/tmp/err.txt", string.Join("\n", errors));
            }
        }
    }
}
