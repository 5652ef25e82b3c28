/*
 * Play-mode NUnit tests for the application's helpers: file-name deduplication, list algorithms
 * over separator-delimited token runs, element serialization through binary plists, file and cloud
 * history stores, path resolution, version comparison, chart JSON, hex parsing and Unix time
 * conversion. Most tests are property checks that loop over random input from Arbitrary, Xorshift
 * or UnityEngine.Random and assert invariants rather than fixed outputs. The history tests use
 * static managers and reset them with Init or Clear before use, and Init must come before any
 * Touch. GetCopyFilenameCases feeds one parameterized test, and the S, C helpers and CharElement
 * supply inputs to the GroupOp test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Unity.Collections;
using UnityEngine;

using BreakFast;
using BreakFast.IO;
using TMPro;
using BreakFast.Helper.Utils;
using System.IO.Compression;
using NanoPlist;

using BreakFast.Cloud;
using System.Globalization;
using BreakFast.ChartJS;
using UnityEngine.TestTools;
using NUnit.Framework;

public class PlayModeTest
{
    /// <summary>
    /// Each entry is, in order, the existing file names, the target folder, the requested name and
    /// the expected full path. A free name comes back unchanged. A taken name gets the lowest
    /// unused _N suffix from 2 up, so gaps are filled: AAA, AAA_2 and AAA_4 give AAA_3. A name only
    /// collides with names that have the same extension, so AAA.mp4 does not block AAA.mpeg.
    /// Repeated list entries such as DDD.mp4 twice have no effect.
    /// </summary>
    private static object[] GetCopyFilenameCases =
    {
        new object[] {
            new List<string>{
                "AAA.mp4",
            },
            "C:\\Users\\demo\\Documents",
            "AAA.mp4",
            "C:\\Users\\demo\\Documents\\AAA_2.mp4",
        },
        new object[] {
            new List<string>{
                "BBB.mp4",
            },
            "C:\\Users\\demo\\Documents",
            "AAA.mp4",
            "C:\\Users\\demo\\Documents\\AAA.mp4",
        },
        new object[] {
            new List<string>{
                "AAA.mp4",
                "AAAA.mp4",
            },
            "C:\\Users\\demo\\Documents",
            "AAA.mp4",
            "C:\\Users\\demo\\Documents\\AAA_2.mp4",
        },
        new object[] {
            new List<string>{
                "AAA.mp4",
                "AAA_2.mp4",
            },
            "C:\\Users\\demo\\Documents",
            "AAA.mp4",
            "C:\\Users\\demo\\Documents\\AAA_3.mp4",
        },
        new object[] {
            new List<string>{
                "AAA.mp4",
                "AAA_2.mp4",
                "AAA_4.mp4",
            },
            "C:\\Users\\demo\\Documents",
            "AAA.mp4",
            "C:\\Users\\demo\\Documents\\AAA_3.mp4",
        },
        new object[] {
            new List<string>{
                "AAA.mp4",
                "AAA_2.mp4",
                "AAA_4.mp4",
                "AAA_6.mp4",
            },
            "C:\\Users\\demo\\Documents",
            "AAA.mp4",
            "C:\\Users\\demo\\Documents\\AAA_3.mp4",
        },
        new object[] {
            new List<string>{
                "AAA.mp4",
                "BBB.mp4",
                "CCC.mp4",
                "DDD.mp4",
                "DDD.mp4",
            },
            "C:\\Users\\demo\\Documents",
            "AAA.mp4",
            "C:\\Users\\demo\\Documents\\AAA_2.mp4",
        },
        new object[] {
            new List<string>{
                "AAA.mpeg",
            },
            "C:\\Users\\demo\\Documents",
            "AAA.mpeg",
            "C:\\Users\\demo\\Documents\\AAA_2.mpeg",
        },
        new object[] {
            new List<string>{
                "AAA.mp4",
            },
            "C:\\Users\\demo\\Documents",
            "AAA.mpeg",
            "C:\\Users\\demo\\Documents\\AAA.mpeg",
        },
        new object[] {
            new List<string>{
                "AAA.mpeg",
                "BBB.mpeg",
            },
            "C:\\Users\\demo\\Documents",
            "AAA.mpeg",
            "C:\\Users\\demo\\Documents\\AAA_2.mpeg",
        },
        new object[] {
            new List<string>{
                "AAA.mp4",
                "BBB.mpeg",
            },
            "C:\\Users\\demo\\Documents",
            "AAA.mpeg",
            "C:\\Users\\demo\\Documents\\AAA.mpeg",
        },
        new object[] {
            new List<string>{
                "AAA.mpeg",
                "AAA_2.mpeg",
                "BBB.mp4",
            },
            "C:\\Users\\demo\\Documents",
            "AAA.mpeg",
            "C:\\Users\\demo\\Documents\\AAA_3.mpeg",
        },
        new object[] {
            new List<string>{
                "AAA.mpeg",
                "AAA_2.mpeg",
                "AAA_4.mpeg",
                "BBB.mp4",
            },
            "C:\\Users\\demo\\Documents",
            "AAA.mpeg",
            "C:\\Users\\demo\\Documents\\AAA_3.mpeg",
        },
        new object[] {
            new List<string>{
                "AAA.mpeg",
                "AAA_2.mpeg",
                "AAA_4.mpeg",
                "AAA.mp4",
                "AAA_2.mp4",
                "AAA_3.mp4",
            },
            "C:\\Users\\demo\\Documents",
            "AAA.mpeg",
            "C:\\Users\\demo\\Documents\\AAA_3.mpeg",
        },
        new object[] {
            new List<string>{
                "AAA.mpeg",
                "AAA_2.mpeg",
                "AAA_4.mpeg",
                "AAA.mp4",
                "AAA_2.mp4",
                "AAA_3.mp4",
            },
            "C:\\Users\\demo\\Documents",
            "AAA.mp4",
            "C:\\Users\\demo\\Documents\\AAA_4.mp4",
        },
    };
    [Test]
    public void IO_AvoidDuplicateName_TEST()
    {
        // Near-miss forms are mixed in: no space before the parenthesis, a double space, a
        // non-numeric parenthesis and an underscore suffix. The assertions below show which of
        // these count as a numbered copy.
        var existing_paths = new List<string>
        {
            "Test",
            "Test()",
            "Test ()",
            "Test  (2)",
            "Test (2)",
            "Test (9)",
            "Test (11)",
            "Test (55)",
            "Test (100)",
            "Test (100) (999) (5555)",
            "Test (100) (999) (5555) (1)",
            "Error (56)",
            "WOW",
            "Test_2",
            "Test(1)",
            "Test(hoge)",
        };

        {
            // A plain name gets " (1)" appended even though higher numbers such as (2) and (100)
            // already exist.
            Assert.AreEqual("Test (1)", File.GetNameAvoidDuplicate(existing_paths, "Test"));
            // A name that already ends in " (n)" has n increased instead of gaining a second
            // suffix: (2) becomes (3).
            Assert.AreEqual("Test (3)", File.GetNameAvoidDuplicate(existing_paths, "Test (2)"));
            Assert.AreEqual("Test (101)", File.GetNameAvoidDuplicate(existing_paths, "Test (100)"));
            // Without a space before the parenthesis, "(1)" is not read as a counter, so a new "
            // (1)" is appended.
            Assert.AreEqual("Test(1) (1)", File.GetNameAvoidDuplicate(existing_paths, "Test(1)"));
            // Only the last " (n)" group is incremented. The earlier (100) and (999) pass through
            // unchanged.
            Assert.AreEqual("Test (100) (999) (5556)", File.GetNameAvoidDuplicate(existing_paths, "Test (100) (999) (5555)"));
            // An empty name that already exists still gets a suffix, which gives " (1)".
            Assert.AreEqual(" (1)", File.GetNameAvoidDuplicate(new[] { "" }, ""));
        }

        // Each round repeatedly asks for the same random base name and adds each answer to the
        // list. None of the 100 answers may already be in the list, so the name search must keep
        // finding new names as collisions pile up.
        for (int testTimes = 0; testTimes < 20; ++testTimes)
        {
            var list = new List<string>();
            var raw_path = Arbitrary.Text(0, 10);
            for (int i = 0; i < 100; ++i)
            {
                var withoutDuplicatedPath = File.GetNameAvoidDuplicate(list, raw_path);
                Assert.IsFalse(list.Contains(withoutDuplicatedPath));
                list.Add(withoutDuplicatedPath);
            }
        }
    }

    [Test]
    public void Algorithm_IndexIsSequencial_TEST()
    {
        // The expected results are true for empty and single-element arrays. Otherwise the result
        // is true only when each value is exactly one more than the one before. {1,3} has a gap
        // and {1,-1} goes down, so both are false.
        Assert.AreEqual(Algorithm.IndexIsSequencial(new int[0]), true);
        Assert.AreEqual(Algorithm.IndexIsSequencial(new int[1] { 1 }), true);
        Assert.AreEqual(Algorithm.IndexIsSequencial(new int[2] { 1, 2 }), true);
        Assert.AreEqual(Algorithm.IndexIsSequencial(new int[2] { 1, 3 }), false);
        Assert.AreEqual(Algorithm.IndexIsSequencial(new int[2] { 1, -1 }), false);
        Assert.AreEqual(Algorithm.IndexIsSequencial(new int[5] { 1, 2, 3, 4, 5 }), true);
        Assert.AreEqual(Algorithm.IndexIsSequencial(new int[4] { 1, 2, 3, 5 }), false);
        Assert.AreEqual(Algorithm.IndexIsSequencial(new int[4] { 8, 2, 3, 5 }), false);
    }

    [Test]
    public void Algorithm_SequenceReferenceEqual_TEST()
    {
        // Seven separate objects, so every slot holds a distinct reference.
        object[] testBase = { new object(), new object(), new object(), new object(), new object(), new object(), new object() };
        Assert.True(Algorithm.SequenceReferenceEqual(testBase, testBase));           // 同じ配列を与えればtrue
        {
            Assert.False(Algorithm.SequenceReferenceEqual(testBase.Skip(1), testBase));  // 配列の長さが違ったらifalse
            Assert.False(Algorithm.SequenceReferenceEqual(testBase, testBase.Skip(1)));  // 配列の長さが違ったらifalse
            // ToArray makes a new array holding the same references. Replacing one slot with a new
            // object therefore changes exactly one reference, and each position is tested in turn.
            for (int i = 0; i < testBase.Length; ++i)
            {
                var oNew = testBase.ToArray();
                oNew[i] = new object();
                Assert.False(Algorithm.SequenceReferenceEqual(testBase, oNew));          // 要素ごとに ReferenceEqual が異なるとfalse
            }
        }
    }

    [Test]
    public void Algorithm_CleanDuplicatedToken_TEST()
    {
        // n = Generate() % 100 gives lists of 0 to 99 tokens. Each token is 3 or 0 with even odds,
        // so both empty lists and long runs of separators occur.
        var rnd = new Xorshift();
        for (int counter = 0; counter < 10000; counter++)
        {
            int n = (int)(rnd.Generate() % 100);
            List<int> tokens = new List<int>();
            for (int i = 0; i < n; i++)
            {
                if (rnd.Uniform() < 0.5)
                {
                    tokens.Add(3); // トークン
                }
                else
                {
                    tokens.Add(0); // 区切り文字
                }
            }
            {

                // For input 3 0 0 3, the assertions allow the clean list to keep at most one of
                // the two 0s. The other 0 must then appear in ErasedTokens so that the two counts
                // still add up to 4.
                var result = Algorithm.CleanDuplicatedToken(tokens, (value) => value == 0);
                foreach (var t in result.ErasedTokens)
                {
                    Assert.AreEqual(t, 0); // ErasedTokensに含まれる値はIsSeparatorを満たしていること
                }
                Assert.AreEqual(result.ErasedTokens.Count + result.CleanList.Count, tokens.Count); // ErasedTokensとCleanListの合計数は、tokenの要素数と同じであること
                for (int i = 1; i < result.CleanList.Count - 1; i++)
                {
                    // CleanList の先頭と終端は調べても意味がないので走査しない
                    if (result.CleanList[i] == 0)
                    {
                        // IsSeparatorを含む場合、その直前/直後にIsSeparatorが存在しないこと
                        Assert.AreNotEqual(result.CleanList[i - 1], 0);
                        Assert.AreNotEqual(result.CleanList[i + 1], 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Two strings and an int with no Equals override, used to check the built-in field-by-field
    /// equality of structs.
    /// </summary>
    struct AnyContent
    {
        public string Text1;
        public string Text2;
        public int value1;
    }

    [Test]
    public void LangTest()
    {
        {
            var content = new AnyContent()
            {
                Text1 = "Text1Text1",
                Text2 = "Text1Text1",
                value1 = 2
            };
            var content2 = new AnyContent()
            {
                Text1 = "Text1Text1",
                Text2 = "Text1Text1",
                value1 = 2
            };
            // ValueType.Equals compares the fields, so two structs built separately from equal
            // strings are equal.
            Assert.IsTrue(content.Equals(content2));

            var content3 = new AnyContent()
            {
                Text1 = "Text1Text2",
                Text2 = "Text1Text1",
                value1 = 2
            };
            // Changing only the first string is enough to make the structs unequal.
            Assert.IsTrue(!content.Equals(content3));
        }

        {
            byte[] b1 = new byte[] { 1, 2 };
            byte[] b2 = new byte[] { 1, 2 };
            // Arrays use reference equality with ==, so two arrays with equal contents are still
            // different.
            Assert.IsFalse(b1 == b2);
            // The comparison relies on Distinct yielding 1 and then 2, in the order they first
            // appear.
            Assert.IsTrue((new int[] { 1, 2, 1, 2 }).Distinct().SequenceEqual(new int[] { 1, 2 }));
        }
    }

    [Test]
    public void GroupingTest()
    {
        // Builds random token lists the same way as the CleanDuplicatedToken test: 0 to 99 tokens,
        // each 3 or 0.
        var rnd = new Xorshift();
        for (int counter = 0; counter < 10000; counter++)
        {
            int n = (int)(rnd.Generate() % 100);
            int count = 0;
            List<int> tokens = new List<int>();
            for (int i = 0; i < n; i++)
            {
                if (rnd.Uniform() < 0.5)
                {
                    tokens.Add(3);
                    count++;
                }
                else
                {
                    tokens.Add(0);
                }
            }

            {
                // The groups are lists of indices into tokens, as the lambda on the next lines
                // shows. Each group must be non-empty, hold no separator position and have
                // consecutive indices. For 3 3 0 3, indices {0,1} and {3} meet these rules.
                var result = Algorithm.GroupBySeparator(tokens, value => value == 0);
                foreach (var group in result)
                {
                    Assert.AreNotEqual(group.Count, 0);
                    Assert.IsTrue(group.All(index => tokens[index] != 0), "include separator ?");
                    Assert.IsTrue(Algorithm.IndexIsSequencial(group), "not sequencial ?");
                }
            }
        }
    }

    [Test]
    public void NormalizeCommonAttributesTEST()
    {
        for (int counter = 0; counter < 10000; counter++)
        {
            // Random element lists come from Arbitrary. Inside every run between separators, each
            // of the five shared layout and color attributes must take exactly one value. The
            // check fails if the generated lists mix values within a run.
            var elements = Arbitrary.ElementsValue(0, 100);
            foreach (var group in Algorithm.GroupBySeparator(elements, e => e.GetElementType() == BreakFast.ElementType.Separator))
            {
                Assert.AreEqual(group.Select(index => elements[index].CommonContent.GroupColor).Distinct().Count(), 1);
                Assert.AreEqual(group.Select(index => elements[index].CommonContent.ElementLayout).Distinct().Count(), 1);
                Assert.AreEqual(group.Select(index => elements[index].CommonContent.FrameLayout).Distinct().Count(), 1);
                Assert.AreEqual(group.Select(index => elements[index].CommonContent.GridLayout).Distinct().Count(), 1);
                Assert.AreEqual(group.Select(index => elements[index].CommonContent.VerticalAlign).Distinct().Count(), 1);
            }
        }
    }

    /// <summary>
    /// Equality is based on Value alone, so two separate instances with the same text are Equal.
    /// This lets the test tell lookup by reference apart from lookup by Equals.
    /// </summary>
    class EqualOverrideClass
    {
        public EqualOverrideClass()
        {
            this.Value = "";
        }
        public string Value { get; set; }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            var cast = (EqualOverrideClass)obj;
            return Value == cast.Value;
        }
    }

    [Test]
    public void ReferenceIndexOfTest()
    {
        for (int counter = 0; counter < 100000; counter++)
        {
            var list = new List<EqualOverrideClass>();
            // Texts are random. If two happen to match, Equals would find the earlier item, while
            // a lookup by reference must still find the exact instance.
            int range = Arbitrary.Integer(1, 10);
            for (int i = 0; i < range; ++i)
            {
                list.Add(new EqualOverrideClass() { Value = Arbitrary.Text(0, 10) });
            }

            for (int i = 0; i < list.Count; ++i)
            {
                // Every item must be found at its own index, even when an earlier item has an
                // equal Value.
                Assert.AreEqual(list.ReferenceIndexOf(list[i]), i);
            }

            // A new instance is never in the list by reference, so the result must be -1 even if
            // its text matches an existing item.
            Assert.AreEqual(list.ReferenceIndexOf(new EqualOverrideClass() { Value = Arbitrary.Text(0, 10) }), -1);

            // Assert.Fail throws an AssertionException, which this catch does not handle. The test
            // therefore fails unless the null argument raises ArgumentNullException first.
            try
            {
                list.ReferenceIndexOf(null);
                Assert.Fail();
            }
            catch (System.ArgumentNullException)
            {
            }
        }
    }

    [Test]
    public void ElementTest()
    {
        // Turns on Unity's native leak detection with stack traces, so any NativeContainer leaked
        // during these round trips is reported with where it was allocated.
        NativeLeakDetection.Mode = NativeLeakDetectionMode.EnabledWithStackTrace;

        for (int counter = 0; counter < 100; ++counter)
        {
            var text = Arbitrary.ElementTextValue();

            // Full round trip: the element is packed into a plist object, written as binary plist
            // bytes, read back and unpacked. The result must equal the original text element.
            Element unpacked = ElementSerialization.UnPackElementFromPlist(Plist.ReadObjectBinary(Plist.WriteObjectBinary(ElementSerialization.PackElementToPlist(text))));
            Assert.AreEqual(text, unpacked);
            Assert.AreNotEqual(text, new ElementSeparator());

            // Changing only the common content must make the elements unequal, so element equality
            // includes the common content.
            var changeCommonOnly = text.SetCommonContent(Arbitrary.ChangeCommonContent(text.CommonContent));
            Assert.AreNotEqual(text, changeCommonOnly);
            var text2 = Arbitrary.ChangeElementText(text);
            Assert.AreNotEqual(text, text2);
        }

        // Runs once. A separator must survive the same binary plist round trip.
        for (int counter = 0; counter < 1; ++counter)
        {
            var unpacked = ElementSerialization.UnPackElementFromPlist(Plist.ReadObjectBinary(Plist.WriteObjectBinary(ElementSerialization.PackElementToPlist(new ElementSeparator()))));
            Assert.AreEqual(unpacked, new ElementSeparator());
        }

        for (int counter = 0; counter < 100; ++counter)
        {
            var element = Arbitrary.ElementValue();
            var unpacked = ElementSerialization.UnPackElementFromPlist(Plist.ReadObjectBinary(Plist.WriteObjectBinary(ElementSerialization.PackElementToPlist(element))));
            Assert.AreEqual(element, unpacked);
        }

        for (int counter = 0; counter < 100; ++counter)
        {
            var elements = Arbitrary.ElementsValue(0, 100);
            // The list form uses the Packs and Unpacks methods for whole lists. NUnit's AreEqual
            // compares the two collections item by item.
            var unpacked = ElementSerialization.UnPackElementsFromPlist(Plist.ReadObjectBinary(Plist.WriteObjectBinary(ElementSerialization.PackElementsPlist(elements))));
            Assert.AreEqual(elements, unpacked);
        }
    }

    [Test]
    public void FileHistoryManager_Test()
    {
        // All Touch times are offsets from this single instant, so their order is fixed whatever
        // the clock does during the test.
        var now = DateTime.Now;
        var num = 10;

        // 最初の追加
        FileHistoryManager.Init();
        Assert.AreEqual(10, num);

        // 100 distinct paths with strictly increasing times. RecentRecords must then list them
        // strictly newest first.
        for (int i = 0; i < 100; i++)
        {
            FileHistoryManager.Touch($"{i}", now.AddSeconds(i));
        }

        var records1 = FileHistoryManager.RecentRecords;
        for (int i = 0; i < records1.Count - 1; i++)
        {
            Assert.True(records1[i].time > records1[i + 1].time);
        }

        FileHistoryManager.Init();
        for (int i = 0; i < 100; i++)
        {
            // Twenty paths, each touched five times at rising times. The strictly newest-first
            // order must hold even when paths repeat.
            FileHistoryManager.Touch($"{i % 20}", now.AddSeconds(i));
        }
        var records2 = FileHistoryManager.RecentRecords;
        for (int i = 0; i < records2.Count - 1; i++)
        {
            Assert.True(records2[i].time > records2[i + 1].time);
        }


        // B and C are given the same older time, so the only record at time `now` is A, which is
        // touched later.
        FileHistoryManager.Init();
        FileHistoryManager.Touch("B", now.AddSeconds(-10));
        FileHistoryManager.Touch("C", now.AddSeconds(-10));

        // Runs when the history changes. The records passed in must match RecentRecords in count
        // and start with A at time `now`.
        Action<ReadOnlyCollection<FileHistoryManager.Record>> changeListener = (records) =>
        {
            Assert.AreEqual(FileHistoryManager.RecentRecords.Count, records.Count);
            Assert.AreEqual(records[0].filePath, "A");
            Assert.AreEqual(records[0].time, now);
        };

        FileHistoryManager.OnHistoryChanged += changeListener; // イベント登録
        FileHistoryManager.Touch("A", now); // A を改めて開いた
        // The listener is removed right away, so later Touch calls do not run its assertions.
        FileHistoryManager.OnHistoryChanged -= changeListener; // イベント削除

        // Init runs only once here, so the ten batches build up in one history. Each batch stamps
        // its paths with the current time plus the batch index.
        FileHistoryManager.Init(); // リセット
        for (int i = 0; i < 10; ++i)
        {
            // テスト用ランダムでデータ登録
            int range = Arbitrary.Integer(0, 20);
            for (int j = 0; j < range; ++j)
            {
                var text = Arbitrary.Text(3, 50);
                Debug.Log(text);
                FileHistoryManager.Touch(text, DateTime.Now.AddSeconds(i));
            }

            // Wraps the current records before the store and load, so they can be compared with
            // what the database returns.
            var before = new ReadOnlyCollection<FileHistoryManager.Record>(FileHistoryManager.RecentRecords);
            FileHistoryManager.StoreInDatabase();
            var after = FileHistoryManager.LoadFromDatabase();

            // Loading must return the same number of records, with the same paths and times in the
            // same order as before storing.
            Assert.AreEqual(before.Count, after.Count);
            for (int j = 0; j < before.Count; ++j)
            {
                Assert.AreEqual(after[j].filePath, before[j].filePath);
                Assert.AreEqual(after[j].time, before[j].time);
                Debug.Log("DateTime: " + after[j].time.ToString("yyyy-MM-dd") + ", path: " + after[j].filePath);
            }
        }
    }

    [Test]
    public void CloudHistoryManager_Test()
    {
        // The store is static and cleared on entry and on exit, so records from this test do not
        // reach other tests.
        CloudHistoryManager.Clear();
        var records = new List<CloudHistoryManager.Record>();
        for (int i = 0; i < 100; i++)
        {
            var guid = ImageCacheManager.CreateGuid();
            var url = "https://bf-cloud-dev.example/" + Arbitrary.Text(10, 15) + "/" + Arbitrary.Text(10, 20);
            var updated = DateTime.Now;
            // The modified string is the current time plus i seconds in "yyyy/MM/dd HH:mm:ss", so
            // each of the 100 records has a different stamp. `updated` is used only to build this
            // string.
            var modified = updated.AddSeconds(i).ToString("yyyy/MM/dd HH:mm:ss");
            var name = Arbitrary.Text(10, 15);
            var isImageCompressed = Arbitrary.Boolean();

            var newRecord = new CloudHistoryManager.Record(guid, modified, name, url, isImageCompressed);
            records.Add(newRecord);
            CloudHistoryManager.AddRecord(newRecord);
        }

        foreach (var newRecord in records)
        {
            // Each record must be found by its generated guid and must equal the record that was
            // added.
            var getRecord = CloudHistoryManager.GetRecord(newRecord.Guid);
            Assert.IsNotNull(getRecord);
            Assert.IsTrue(getRecord.Equals(newRecord));
        }

        CloudHistoryManager.Clear();
    }

    [Test]
    public void Algorithm_GetLFString_Test()
    {
        // CRLF and a lone CR both become LF, and an existing LF is kept. The cases below check one
        // and two breaks at the start, middle and end.
        Assert.AreEqual("AAA\nBBB", Algorithm.GetLFString("AAA\r\nBBB"));
        Assert.AreEqual("AAA\nBBB", Algorithm.GetLFString("AAA\nBBB"));
        Assert.AreEqual("AAA\nBBB", Algorithm.GetLFString("AAA\rBBB"));

        Assert.AreEqual("AAA\n\nBBB", Algorithm.GetLFString("AAA\r\n\r\nBBB"));
        Assert.AreEqual("AAA\n\nBBB", Algorithm.GetLFString("AAA\n\nBBB"));
        Assert.AreEqual("AAA\n\nBBB", Algorithm.GetLFString("AAA\r\rBBB"));

        Assert.AreEqual("\nAAA\nBBB", Algorithm.GetLFString("\r\nAAA\r\nBBB"));
        Assert.AreEqual("\nAAA\nBBB", Algorithm.GetLFString("\nAAA\nBBB"));
        Assert.AreEqual("\nAAA\nBBB", Algorithm.GetLFString("\rAAA\rBBB"));

        Assert.AreEqual("AAA\nBBB\n", Algorithm.GetLFString("AAA\r\nBBB\r\n"));
        Assert.AreEqual("AAA\nBBB\n", Algorithm.GetLFString("AAA\nBBB\n"));
        Assert.AreEqual("AAA\nBBB\n", Algorithm.GetLFString("AAA\rBBB\r"));

        // Joins every pair of break sequences between AAA and BBB. Each pair must give exactly two
        // LFs. For example, "\r\n" followed by "\r" gives "\n\n".
        var candidates = new string[] { "\r", "\r\n", "\n" };
        foreach (var word1 in candidates)
        {
            foreach (var word2 in candidates)
            {
                // "\r" followed by "\n" is skipped because the two together form one CRLF, which
                // would give a single LF.
                if (word1 != "\r" || word2 != "\n")
                {
                    Assert.AreEqual("AAA\n\nBBB", Algorithm.GetLFString($"AAA{word1}{word2}BBB"));
                }
            }
        }

    }

    /// <summary>
    /// nameof ties this to the static field. Each object[] in it supplies the four parameters in
    /// order.
    /// </summary>
    [TestCaseSource(nameof(GetCopyFilenameCases))]
    public void Algorithm_GetCopyFilename_Test(List<string> filelist, string exportDataPath, string originalFilename, string resultFilename)
    {
        Assert.AreEqual(resultFilename, Algorithm.GetCopyFilename(filelist, exportDataPath, originalFilename));
    }

    [UnityTest]
    public IEnumerator PlayModeTestWithEnumeratorPasses()
    {
        yield return null;
    }

    /// <summary>
    /// Builds a separator. GroupOp also gets this as its factory for any separators it inserts.
    /// </summary>
    private static CharElement S()
    {
        return new CharElement { c = '-', is_separator = true, is_selected = false };
    }
    /// <summary>
    /// Builds a non-separator element with the given selection state. The character lets the tests
    /// see where each element ends up.
    /// </summary>
    private static CharElement C(char charactor, bool selected)
    {
        return new CharElement { c = charactor, is_separator = false, is_selected = selected };
    }

    [Test]
    public void EnumExtensionTest()
    {
        // Without None, the cycle is Plain, Sub, Primal and back to Plain, and None enters the
        // cycle at Plain.
        Assert.AreEqual(BreakFast.ElementColorType.None.NextColorWithoutNone(), BreakFast.ElementColorType.Plain);
        Assert.AreEqual(BreakFast.ElementColorType.Plain.NextColorWithoutNone(), BreakFast.ElementColorType.Sub);
        Assert.AreEqual(BreakFast.ElementColorType.Sub.NextColorWithoutNone(), BreakFast.ElementColorType.Primal);
        Assert.AreEqual(BreakFast.ElementColorType.Primal.NextColorWithoutNone(), BreakFast.ElementColorType.Plain);

        Assert.AreEqual(BreakFast.ElementColorType.None.NextColorWithNone(), BreakFast.ElementColorType.Plain);
        Assert.AreEqual(BreakFast.ElementColorType.Plain.NextColorWithNone(), BreakFast.ElementColorType.Sub);
        Assert.AreEqual(BreakFast.ElementColorType.Sub.NextColorWithNone(), BreakFast.ElementColorType.Primal);
        // With None, None sits in the cycle after Primal, so Primal moves on to None instead of
        // Plain.
        Assert.AreEqual(BreakFast.ElementColorType.Primal.NextColorWithNone(), BreakFast.ElementColorType.None);
    }

    struct CharElement
    {
        public char c;
        public bool is_separator;
        public bool is_selected;
        /// <summary>
        /// The separator flag wins over selection. Otherwise the element is sorted by is_selected.
        /// </summary>
        public Algorithm.GroupCategory Category()
        {
            return is_separator ? Algorithm.GroupCategory.Separator : (is_selected ? Algorithm.GroupCategory.SelectedElement : Algorithm.GroupCategory.UnSelectedElement);
        }
    }
    // GroupOp関数のテスト
    [Test]
    public void Algorithm_GroupOp_TEST()
    {
        // SE1SE2SE3S の形で連続して選択されている要素はあるか？をチェックします。
        List<CharElement> g = Algorithm.GroupOp<CharElement>(new List<CharElement> { S(), C('1', true), S(), C('2', true), S(), C('3', true), S() }, e => e.Category(), () => S());
        // With every element selected, each in its own group, 1, 2 and 3 come out at indices 1, 2
        // and 3, so no separator is left between them.
        Assert.AreEqual(g[1].c, '1');
        Assert.AreEqual(g[2].c, '2');
        Assert.AreEqual(g[3].c, '3');


        // SE1SE2SE3S の形で間に非表示を含んでいる場合テストします。
        List<CharElement> h = Algorithm.GroupOp<CharElement>(new List<CharElement> { S(), C('1', false), S(), C('2', true), S(), C('3', true), S() }, e => e.Category(), () => S());
        // An unselected 1 stays at index 1. The selected 2 and 3 come out next to each other at
        // indices 3 and 4.
        Assert.AreEqual(h[1].c, '1');
        Assert.AreEqual(h[3].c, '2');
        Assert.AreEqual(h[4].c, '3');


        // 不要なSの追加が行われていないかをテストします。
        List<CharElement> j = Algorithm.GroupOp<CharElement>(new List<CharElement> { S(), C('1', true), S(), C('2', false), S(), C('3', true), S() }, e => e.Category(), () => S());
        // The selected 1 and 3 are drawn together at indices 1 and 2, and the unselected 2 moves
        // behind them to index 4.
        Assert.AreEqual(j[1].c, '1');
        Assert.AreEqual(j[2].c, '3');
        Assert.AreEqual(j[4].c, '2');


        // SE12SE3SE4S の形で間に非表示を含んでいる場合テストします。
        List<CharElement> h3 = Algorithm.GroupOp<CharElement>(new List<CharElement> { S(), C('1', false), C('2', true), S(), C('3', false), S(), C('4', true), S() }, e => e.Category(), () => S());
        // The mixed group 1 and 2 is split: the unselected 1 stays at index 1 and the selected 2
        // joins 4 at indices 3 and 4. The unselected 3 moves to index 6.
        Assert.AreEqual(h3[1].c, '1');
        Assert.AreEqual(h3[3].c, '2');
        Assert.AreEqual(h3[4].c, '4');
        Assert.AreEqual(h3[6].c, '3');

        // SE12SE34S
        List<CharElement> l = Algorithm.GroupOp<CharElement>(new List<CharElement> { S(), C('1', true), C('2', true), S(), C('3', true), C('4', true), S() }, e => e.Category(), () => S());
        // Two groups, both fully selected, merge into one run of 1, 2, 3, 4 at indices 1 to 4.
        Assert.AreEqual(l[1].c, '1');
        Assert.AreEqual(l[2].c, '2');
        Assert.AreEqual(l[3].c, '3');
        Assert.AreEqual(l[4].c, '4');

        // SE12SE3SE4S
        List<CharElement> l2 = Algorithm.GroupOp<CharElement>(new List<CharElement> { S(), C('1', true), C('2', true), S(), C('3', false), S(), C('4', true), S() }, e => e.Category(), () => S());
        // The selected 1, 2 and 4 form one run at indices 1 to 3. The unselected 3 moves after
        // them to index 5.
        Assert.AreEqual(l2[1].c, '1');
        Assert.AreEqual(l2[2].c, '2');
        Assert.AreEqual(l2[3].c, '4');
        Assert.AreEqual(l2[5].c, '3');

        // SE1SE2SE34SE5SE6S
        List<CharElement> l3 = Algorithm.GroupOp<CharElement>(new List<CharElement> { S(), C('1', true), S(), C('2', false), S(), C('3', true), C('4', true), S(), C('5', false), S(), C('6', true), S() }, e => e.Category(), () => S());
        // The selected 1, 3, 4 and 6 fill indices 1 to 4. The unselected 2 and 5 follow at indices
        // 6 and 8, in their original order.
        Assert.AreEqual(l3[1].c, '1');
        Assert.AreEqual(l3[2].c, '3');
        Assert.AreEqual(l3[3].c, '4');
        Assert.AreEqual(l3[4].c, '6');
        Assert.AreEqual(l3[6].c, '2');
        Assert.AreEqual(l3[8].c, '5');

    }

    [Test]
    public void AppClipboard_InterpolatePath_TEST()
    {
        // Relative video paths, with and without parent steps, checked against documents in
        // different folders.
        var listRelativePath = new string[]
        {
            @"..\video.mp4",
            @"..\..\video.mov",
            @"aaaaaa1536740098.mp4",
            @"..\This is a video.mov",
            @"..\..\..\This_is_a_movie.mov"
        };
        var listDocumentPath = new string[]
        {
            @"C:\Users\Breakfast\Documents\documentA.bf",
            @"C:\Users\Breakfast\Documents\documentB.bf",
            @"C:\Users\Breakfast\Documents\BreakfastDocuments\日本語ドキュメント.bf",
            @"C:\Users\Breakfast\This is a document.bf",
            @"C:\Users\demo\Downloads\This_is_a_document_2.bf",
        };

        // Checks every pairing of the document the clipboard was filled from with the document
        // being viewed, for every relative path.
        foreach (var clipboardDocPath in listDocumentPath)
        {
            foreach (var viewingDocPath in listDocumentPath)
            {
                foreach (var relativePath in listRelativePath)
                {
                    var content = ElementImage.Default(ImageType.Video).Content;
                    content.VideoRelativePath = relativePath;
                    // The stored absolute path is Path.Combine of the clipboard document path and
                    // the relative path, taken as given.
                    content.VideoAbsolutePath = System.IO.Path.Combine(clipboardDocPath, relativePath);
                    var x = new ElementImage(content);
                    AppClipboard.Data = new ClipboardDataElements(clipboardDocPath, new List<BreakFast.Element> { x });

                    var exportedElement = (AppClipboard.Data as ClipboardDataElements).Export().FirstOrDefault() as BreakFast.ElementImage;
                    // After export, resolving the video against any viewing document must return
                    // the absolute path stored at copy time.
                    Assert.AreEqual(content.VideoAbsolutePath, exportedElement.GetVideoPath(viewingDocPath));
                }
            }
        }
    }

    [Test]
    public void VersionCompare_TEST()
    {
        for (var i = 0; i < 1000; i++)
        {
            var myVer = GenerateRandomVersionNumbers();
            var newVer = GenerateRandomVersionNumbers();

            // Works out the expected answer: compare components from left to right, and the first
            // difference decides 1 or -1. If the shared part is equal, the longer version is
            // greater. For example, 1.2.3 against 1.2 gives 1.
            var compareMin = Mathf.Min(myVer.Length, newVer.Length);
            var result = 0;
            for (var j = 0; j < compareMin; j++)
            {
                if (myVer[j] != newVer[j])
                {
                    result = myVer[j] > newVer[j] ? 1 : -1;
                    break;
                }
            }

            if (result == 0 && myVer.Length != newVer.Length)
            {
                result = myVer.Length > newVer.Length ? 1 : -1;
            }

            var strVer1 = string.Join(".", myVer);
            var strVer2 = string.Join(".", newVer);
            Debug.LogFormat("CompareTo[{0}]: {1}, {2} => {3}", i, strVer1, strVer2, result);
            Assert.IsTrue(result == UpdateNotification.CompareVersion(strVer1, strVer2));
        }

        // A fixed case: an extra trailing component makes the version greater.
        Assert.IsTrue(1 == UpdateNotification.CompareVersion("0.9.2.1", "0.9.2"));
    }

    [Test]
    public void VersionContain_TEST()
    {
        // The third value is the expected result. It is true when the second version is a prefix
        // of the first, including equality. It is false when the second is longer or differs in
        // any shared component, as with 0.1 against 0.2.
        var list = new List<(int[], int[], bool)>();
        list.Add((new int[] { 0, 1 }, new int[] { 0, 1, 2 }, false));
        list.Add((new int[] { 0, 1 }, new int[] { 0, 1 }, true));
        list.Add((new int[] { 0, 1 }, new int[] { 0, 2 }, false));
        list.Add((new int[] { 0, 1, 1 }, new int[] { 0, 1 }, true));
        list.Add((new int[] { 0, 1, 1 }, new int[] { 0, 1, 1 }, true));
        list.Add((new int[] { 0, 1, 1 }, new int[] { 0, 1, 2 }, false));
        list.Add((new int[] { 0, 1, 2, 3 }, new int[] { 0, 1 }, true));
        list.Add((new int[] { 0, 1, 2, 3 }, new int[] { 0, 1, 2 }, true));
        list.Add((new int[] { 0, 1, 2, 3 }, new int[] { 0, 1, 2, 3 }, true));
        foreach (var value in list)
        {
            var source = value.Item1;
            var target = value.Item2;
            Assert.IsTrue(value.Item3 == UpdateNotification.ContainsVersionNumbers(source, target));
        }
    }
    private int[] GenerateRandomVersionNumbers()
    {
        // Range(int, int) excludes its upper bound, so versions have 2 or 3 components, each from
        // 0 to 100.
        var list = new int[UnityEngine.Random.Range(2, 4)];
        for (var i = 0; i < list.Length; i++)
        {
            list[i] = UnityEngine.Random.Range(0, 101);
        }
        return list;
    }

    [Test]
    public void PathCombine_TEST()
    {
        string[] relativeElementPaths = new string[]{
            @"../../folder/documents/document.bf",
            @"../downloads/document.bf",
            @"./日本語/document.bf",
            @"../日本語/document.bf"
        };
        string[] absoluteDocumentPaths = new string[]{
            @"/Users/sampleuser/Documents/document.bf",
            @"/Users/sampleuser/_document.bf",
            @"/Users/sampleuser/_document.bf",
            @"/Users/",
            @"/Users/guest01"
        };
        foreach (var relative in relativeElementPaths)
        {
            foreach (var path in absoluteDocumentPaths)
            {
                // GetDirectoryName drops everything after the last separator, so ".." counts from
                // the folder. For "/Users/" the directory is "/Users", and for "/Users/guest01" it
                // is also "/Users". GetFullPath then collapses the "." and ".." segments.
                Debug.Log(System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), relative)));
            }
        }
    }

    [Test]
    public void ResolvePath_TEST()
    {
        // Document locations on two drive letters and under a Unix-style root, some with non-ASCII
        // folder names.
        string[] testcaseDocument = new string[]{
            @"C:\Users\sampleuser\Documents\document0.bf",
            @"C:\Users\sampleuser\Documents\Breakfast\document1.bf",
            @"C:\Users\sampleuser\Documents\Breakfast\ドキュメント\漢字のファイルパス\document1.bf",
            @"C:\Users\日本語ユーザー\ドキュメント\漢字のファイルパス\document1.bf",
            @"C:\Users\document2.bf",
            @"C:\document3.bf",
            @"D:\Users\sampleuser\Documents\document0.bf",
            @"D:\Users\sampleuser\Documents\Breakfast\document1.bf",
            @"D:\Users\sampleuser\Documents\Breakfast\ドキュメント\漢字のファイルパス\document1.bf",
            @"D:\Users\日本語ユーザー\ドキュメント\漢字のファイルパス\document1.bf",
            @"D:\Users\document2.bf",
            @"D:\document3.bf",
            @"/Users/sampleuser/Documents/document0.bf",
            @"/Users/sampleuser/Documents/Breakfast/document1.bf",
            @"/Users/sampleuser/Documents/Breakfast/ドキュメント/漢字のファイルパス/document1.bf",
            @"/Users/日本語ユーザー/ドキュメント/漢字のファイルパス/document1.bf",
            @"/Users/document2.bf",
            @"/document3.bf",
        };

        // The same relative paths written with backslashes and with forward slashes, with and
        // without a leading "." or "..".
        string[] testcasesRElativePaths = new string[]{
            @".\Data\Samples\movie0.mp4",
            @"..\Videos\Samples\movie1.mp4",
            @"..\Videos\Samples\movie1_日本語が含まれている.mp4",
            @"..\..\Samples\movie2.mp4",
            @"Data\movie3.mp4",
            @"./Data/Samples/movie0.mp4",
            @"../Videos/Samples/movie1.mp4",
            @"../Videos/Samples/movie1_日本語が含まれている.mp4",
            @"../../Samples/movie2.mp4",
            @"Data/movie3.mp4",
        };

        // Absolute video paths with both separator styles. They include a D: drive path checked
        // against C: documents and paths outside the document tree.
        string[] testcasesAbsolutePaths = new string[]{
            @"C:\Users\movie0.mov",
            @"C:\Users\sampleuser\Documents\movie1.mov",
            @"C:\Users\sampleuser\Videos\movie1_日本語が含まれている.mp4",
            @"C:\Users\sampleuser\movie2.mov",
            @"C:\Users\sampleuser\Videos\movie3.mov",
            @"C:\Users\日本語ユーザー\ドキュメント\movie3_2.mov",
            @"C:\Users\日本語ユーザー\ドキュメント\Videos\movie3.mov",
            @"C:\Temp\abcdefg\movie4.mov",
            @"C:\movie5.mov",
            @"D:\movie6.mov",
            @"C:/Users/movie0.mov",
            @"C:/Users/sampleuser/Documents/movie1.mov",
            @"C:/Users/sampleuser/Videos/movie1_日本語が含まれている.mp4",
            @"C:/Users/sampleuser/movie2.mov",
            @"C:/Users/sampleuser/Videos/movie3.mov",
            @"C:/Users/日本語ユーザー/ドキュメント/movie3_2.mov",
            @"C:/Users/日本語ユーザー/ドキュメント/Videos/movie3.mov",
            @"C:/Temp/abcdefg/movie4.mov",
            @"C:/movie5.mov",
            @"D:/movie6.mov",
        };

        // 1ドキュメントにつき、絶対経路を相対経路に変換して、もう一度絶対経路に修復できるか？テスト
        foreach (var documentPath in testcaseDocument)
        {
            // One resolver is bound to each document path and used in both directions.
            var resolver = new PathResolver(documentPath);

            Debug.Log("[PlayModeTest] Start Relative Test.");
            foreach (var relativeElementPath in testcasesRElativePaths)
            {
                Debug.Log("[PlayModeTest] document: " + documentPath + ", relative: " + relativeElementPath);
                var relativeToAbsolutePath = resolver.ParseToAbsolute(relativeElementPath);
                Debug.Log("[PlayModeTest] relativeToAbsolute: " + relativeToAbsolutePath);

                var revert = resolver.ParseToRelative(relativeToAbsolutePath);
                Debug.Log("[PlayModeTest] revert: " + revert);

                // The check runs from absolute back to absolute, not against the original relative
                // string, so spelling differences such as "./" or the separator style in the
                // relative form do not matter.
                Assert.IsTrue(relativeToAbsolutePath == resolver.ParseToAbsolute(resolver.ParseToRelative(relativeToAbsolutePath)));
            }

            Debug.Log("[PlayModeTest] Start Absolute Test.");
            foreach (var absoluteMoviePath in testcasesAbsolutePaths)
            {
                Debug.Log("[PlayModeTest] document: " + documentPath + ", absolute: " + absoluteMoviePath);
                var absoluteToRelativePath = resolver.ParseToRelative(absoluteMoviePath);
                Debug.Log("[PlayModeTest] absoluteToRelative: " + absoluteToRelativePath);

                var revert = resolver.ParseToAbsolute(absoluteToRelativePath);
                Debug.Log("[PlayModeTest] revert: " + revert);

                Debug.Log("[PlayModeTest] <color=red>" + absoluteMoviePath + " -> " + resolver.ParseToAbsolute(absoluteToRelativePath) + "</color>");
                // The round trip absolute, relative, absolute must give the normalized form of the
                // original, so differences that Normalize removes are allowed.
                Assert.IsTrue(PathResolver.Normalize(absoluteMoviePath) == resolver.ParseToAbsolute(absoluteToRelativePath));
            }
        }
    }

    [Test]
    public void ChartSerialize_TEST()
    {
        for (int i = 0; i < 1000; i++)
        {
            var Labels = new List<string>();
            var Datas = new List<double>();
            for (int j = 0; j < 10; j++)
            {
                Labels.Add($"Element_{j}");
                // Even iterations use float values and odd iterations use whole numbers. Both are
                // stored as double, so both kinds go through the JSON round trip.
                if (i % 2 == 0) Datas.Add(UnityEngine.Random.Range(0f, 100f)); // FLOAT テスト
                else Datas.Add(UnityEngine.Random.Range(0, 100)); // INT テスト
            }
            var Set = new DataSet()
            { //データセット
                label = "Title",
                data = Datas
            };
            var origin = new ChartData()
            {
                labels = Labels, //ラベル
                datasets = new List<DataSet>() { Set } //データ
            };

            // JsonUtility writes the chart out and reads it back into a new ChartData. Every data
            // value must then equal the original exactly.
            var restore = JsonUtility.FromJson<ChartData>(JsonUtility.ToJson(origin));
            for (int k = 0; k < restore.datasets.Count; k++)
            {
                var data1 = restore.datasets[k];
                var data2 = origin.datasets[k];
                for (int l = 0; l < data1.data.Count; ++l)
                {
                    var r = data1.data[l];
                    var o = data2.data[l];
                    Assert.AreEqual(r, o);
                }
            }

        }
    }

    [Test]
    public void CharConvert_TEST()
    {
        char[] hexchars = "0123456789abcdef".ToCharArray();
        for (int i = 0; i < hexchars.Length; ++i)
        {
            Debug.Log(hexchars[i]);
            var r = CharConvert.HexCharToDecimal(hexchars[i]);
            Debug.Log((int)r);
            // Each lowercase hex digit must map to its own value: the character at index i gives
            // i, for example 'c' gives 12.
            Assert.AreEqual(r, i);
        }

        // Every value from 0 to 0xFFFF, written as four lowercase hex digits, must parse back. For
        // example, 4779 becomes "12ab" and then 4779 again.
        for (int i = 0; i < 0xFFFF + 1; ++i)
        {
            var valueA = i.ToString("x4").ToCharArray();
            var result = CharConvert.Hex2BytesCharArrayToNumeric(valueA);
            Assert.AreEqual(i, result);
        }
    }

    [Test]
    public void Time_Convert_TEST()
    {
        var difinedUnixTime = 1774969200;

        string unix_time_str;
        string now_dateTmeStr;
        // unix time から DateTime への不変変換経路
        {
            var dto = DateTimeOffset.FromUnixTimeSeconds(difinedUnixTime);
            var dt = dto.UtcDateTime;
            // Converted to UTC and formatted with the invariant culture. The quoted 'T' and 'Z'
            // are literal characters, so the text does not depend on the machine's locale or time
            // zone.
            unix_time_str = dt.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        // DateTime を文字列へ保存し、文字列から DateTime へ変換するとき
        {
            // The same seconds go through a string and back with long.Parse, as when a stored
            // value is read. The resulting text must match the direct path.
            var dto = DateTimeOffset.FromUnixTimeSeconds(long.Parse(difinedUnixTime.ToString()));
            var dt = dto.UtcDateTime;
            now_dateTmeStr = dt.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        Debug.LogFormat("timeStr: {0}", unix_time_str);
        Assert.AreEqual(unix_time_str, now_dateTmeStr);

        // unix time 比較テスト
        var time_a = DateTimeOffset.FromUnixTimeSeconds(difinedUnixTime);
        // 10000 seconds later must compare greater.
        var time_b = DateTimeOffset.FromUnixTimeSeconds(difinedUnixTime + 10000);
        Assert.IsTrue(time_a < time_b);
        // CompareTo is expected to return exactly -1 and 1 here, not just a negative or positive
        // value.
        Assert.AreEqual(time_a.CompareTo(time_b), -1);
        Assert.AreEqual(time_b.CompareTo(time_a), 1);
    }
}
