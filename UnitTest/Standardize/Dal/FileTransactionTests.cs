/*
 * Checks that the file transaction undoes or completes changes to a knowledgebase folder of the
 * test's own. One test rolls back a provider removal, then a series of renames, a creation and
 * deletions; the other commits nested folder deletions. The static delete calls come only after
 * the instance whose Rollback or Commit the assertions expect to act on them is constructed.
 */
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Synonor.Drademex.Standardize;
using Synonor.Drademex.Standardize.Dal;

namespace UnitTest.Standardize.Dal
{
    /// <summary>
    /// The file transaction that the knowledgebase's saves and removals go through, rolled back
    /// and committed in a knowledgebase of the test's own.
    /// </summary>
    [TestClass]
    public class FileTransactionTests
    {
        [TestMethod]
        public void RollbackRestoresWhatTheTransactionChanged()
        {
            string folder = Knowledgebase.BuildNew();
            DalBinaryProvider provider = Knowledgebase.OpenProvider(folder);
            using (ITransaction transaction = provider.BeginTransaction())
            {
                // The removal runs inside the transaction and is rolled back before the using
                // block disposes it.
                provider.RemoveGazetteerLookupsForCountry("GBR");
                transaction.Rollback();
            }

            // Checked after disposal, so the GBR lookups must survive both rollback and dispose.
            Assert.IsTrue(provider.IsGazetteerLookupsForCountryExist("GBR"));

            // A folder renamed twice, a new folder renamed, and a file and a folder marked deleted
            // inside a folder marked deleted after them.
            Directory.CreateDirectory(Path.Combine(folder, "A"));
            string file = Path.Combine(folder, "P", "Q", "x.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "x");
            var fileTransaction = new FileTransaction(folder);
            fileTransaction.RenameDirectory(Path.Combine(folder, "A"), Path.Combine(folder, "B"));
            // A becomes B, then C; rollback must undo both renames to bring back A and leave no C.
            fileTransaction.RenameDirectory(Path.Combine(folder, "B"), Path.Combine(folder, "C"));
            fileTransaction.CreateDirectory(Path.Combine(folder, "N"));
            // N is both created and renamed within the transaction, so rollback must leave neither
            // N nor M.
            fileTransaction.RenameDirectory(Path.Combine(folder, "N"), Path.Combine(folder, "M"));
            FileTransaction.DeleteFile(file);
            // Q is deleted before its parent P, and rollback must still restore x.bin with its
            // content "x".
            FileTransaction.DeleteDirectory(Path.Combine(folder, "P", "Q"));
            FileTransaction.DeleteDirectory(Path.Combine(folder, "P"));

            fileTransaction.Rollback();

            Assert.IsTrue(Directory.Exists(Path.Combine(folder, "A")));
            Assert.IsFalse(Directory.Exists(Path.Combine(folder, "C")));
            Assert.IsFalse(Directory.Exists(Path.Combine(folder, "N")) || Directory.Exists(Path.Combine(folder, "M")));
            Assert.AreEqual("x", File.ReadAllText(file));
        }

        [TestMethod]
        public void CommitDeletesNestedFoldersMarkedDeleted()
        {
            string folder = Knowledgebase.BuildNew();
            Directory.CreateDirectory(Path.Combine(folder, "P", "Q"));
            var fileTransaction = new FileTransaction(folder);
            FileTransaction.DeleteDirectory(Path.Combine(folder, "P", "Q"));
            FileTransaction.DeleteDirectory(Path.Combine(folder, "P"));

            fileTransaction.Commit();

            // The pattern counts every top-level folder whose name begins with P, so zero means
            // none is left.
            Assert.AreEqual(0, Directory.GetDirectories(folder, "P*").Length);
        }
    }
}
