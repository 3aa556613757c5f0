/*
 * Checks three shared libraries against files in the application base directory. A config node is
 * saved into Ap.config and read back with defaults filled in, an INI language lookup falls back
 * between languages, and JSON decodes into Hashtables and ArrayLists. The tests write to Ap.config
 * and both INI files, so the output directory's state changes with each run.
 */
using System;
using System.Collections;
using System.IO;
using AcsLanguage;
using AcsSystem;
using Xunit;

namespace Tests
{
    public class BaseLibsTests
    {
        static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void ConfigNodeSavesToApConfigAndFillsMissingDefaults()
        {
            // Only px is passed, so the IsOpenPassword value asserted below must be a default that
            // SetData added; DataModel.px shows the string "77" also read back as the number 77.
            Assert.True(GlobalAPConfig.WX.SetData(new Hashtable { { "px", "77" } }));

            Hashtable onDisk = (Hashtable)((Hashtable)APJson.Decode(File.ReadAllText(Base + "Ap.config")))["WX"];
            Assert.Equal("77", onDisk["px"]);
            Assert.Equal("false", onDisk["IsOpenPassword"]);
            Assert.Equal("77", GlobalAPConfig.WX.GetData()["px"]);
            Assert.Equal(77, GlobalAPConfig.WX.DataModel.px);
        }

        [Fact]
        public void LanguageLookupInChineseAndEnglishFallsBackToChinese()
        {
            // Each run appends this section to zh-CN.ini again, so the key exists only in the
            // Chinese file.
            File.AppendAllText(Base + "INI/zh-CN.ini", "\n[TestOnly]\nOnlyInChinese=仅中文\n");

            ChangeLang.LoadIni("zh-CN");
            Assert.Equal("男", ChangeLang.GetBackstageString("LanNan", "Employee"));
            Assert.Equal("默认", ChangeLang.GetBackstageString("NoSuchKey", "Employee", "默认"));

            ChangeLang.LoadIni("en-US");
            Assert.Equal("Male", ChangeLang.GetBackstageString("LanNan", "Employee"));
            Assert.Equal("仅中文", ChangeLang.GetBackstageString("OnlyInChinese", "TestOnly"));
            // After the English lookup falls back, en-US.ini holds the key with a [G] prefix on
            // the Chinese text, so the fallback is also written into the English file.
            Assert.Contains("OnlyInChinese=[G]仅中文", File.ReadAllText(Base + "INI/en-US.ini"));

            Assert.Equal("是", new Chinese__Simplified_().Yes);
            Assert.Equal("Yes", new English__Simplified_().Yes);
        }

        [Fact]
        public void JsonDecodeGivesHashtablesAndArrayLists()
        {
            // An integer decodes as int, a fraction as double, true as bool and null as null, as
            // the following asserts check.
            Hashtable ht = (Hashtable)APJson.Decode("{\"a\":1,\"b\":\"x\",\"c\":[{\"d\":true},2.5,null]}");
            Assert.Equal(1, ht["a"]);
            Assert.Equal("x", ht["b"]);
            ArrayList c = (ArrayList)ht["c"];
            Assert.Equal(true, ((Hashtable)c[0])["d"]);
            Assert.Equal(2.5, c[1]);
            Assert.Null(c[2]);
            Assert.Equal("{\"a\":1}", APJson.Encode(new Hashtable { { "a", 1 } }));
        }
    }
}
