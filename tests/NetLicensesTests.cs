/*
 * Checks the licence engine's public calls against the registry key that they read and write, with
 * every key and activation refused. The constructor deletes the whole subtree, so each test starts
 * with no key at all. Results are read back by reopening the key through Key(). All tests share
 * the one engine instance that GetInstance returns, so the only state carried between them is in
 * the registry.
 */
using Microsoft.Win32;
using NetLicenses;
using Xunit;

// The licence engine's stand-in refuses everything: each job runs behind it.
public class NetLicensesTests
{
    const string Path = "SOFTWARE\\Zalrevel Medical\\SimMan 3G";
    readonly Licenses licenses = Licenses.GetInstance();

    public NetLicensesTests()
    {
        // Passing false means an absent subtree raises no exception, so the first test behaves the
        // same as every later one.
        Registry.LocalMachine.DeleteSubKeyTree(Path, false);
    }

    /// <summary>
    /// CreateSubKey opens the key when it already exists, so calling this after the engine has
    /// written shows the engine's values.
    /// </summary>
    static RegistryKey Key() => Registry.LocalMachine.CreateSubKey(Path);

    [Fact]
    public void AddKeyIsRefusedWithItsText()
    {
        ReturnCode code = licenses.addKey("ABCD-EFGH-IJKL", "User");
        Assert.Equal(ReturnCode.SignatureBad, code);
        Assert.Equal("broken key", Licenses.returnCodeToString(code));
    }

    [Fact]
    public void ActivationIsRefused()
    {
        Assert.Equal("", licenses.generateActivationCode("ABCD-EFGH-IJKL"));
        Assert.False(licenses.activate("REPLY", "User"));
    }

    [Fact]
    public void LoadCreatesAndStoresAnEmptyListThenReadsItBack()
    {
        Assert.True(licenses.load());
        Assert.Equal("", Key().GetValue("LICENSES"));
        Assert.True(licenses.load());
        Key().SetValue("LICENSES", "forged-key-list");
        Assert.True(licenses.load()); // the forged list does not load: a fresh empty one is stored
        Assert.Equal("", Key().GetValue("LICENSES"));
    }

    [Fact]
    public void NoPackageIsAcquirableEvenWhenUpgraded()
    {
        Key().SetValue("UpgradeCode", "P");
        Assert.Empty(licenses.acquirablePackages());
        Assert.Equal("", licenses.getFormattedLicenseString());
    }

    [Fact]
    public void InstallerHandOverIsMergedAndCleared()
    {
        Assert.False(licenses.needNewPackagesMerge());
        RegistryKey key = Key();
        // Two entries are separated by a semicolon: one has four comma-separated fields and one,
        // "bad", has none. The merge must consume both without making any package acquirable.
        key.SetValue("NEW_PACKAGES", "ABCD-EFGH,1234-5678,REPLY,User;bad");
        key.SetValue("REMOVE_PACKAGES", "260;x");
        Assert.True(licenses.needNewPackagesMerge());
        Assert.True(licenses.newPackagesMerge());
        Assert.False(licenses.needNewPackagesMerge());
        Assert.Null(Key().GetValue("NEW_PACKAGES"));
        Assert.Empty(licenses.acquirablePackages());
        // The hand-over values are gone after the first merge, so a second merge has nothing to do
        // and returns false.
        Assert.False(licenses.newPackagesMerge());
    }

    [Fact]
    public void PackageNameFromFileNameUsesTheDeclaredOrStoredName()
    {
        Assert.Equal("TraumaPatientCases", licenses.getPackageNameFromFileName("trauma1_case.xml"));
        Assert.Equal("Unknown package", licenses.getPackageNameFromFileName("other.xml"));
        Key().SetValue("PACKAGE_NAME_290", "ACLS Volume 1");
        Assert.Equal("ACLS Volume 1", licenses.getPackageNameFromFileName("aclsVol1x.xml"));
    }
}
