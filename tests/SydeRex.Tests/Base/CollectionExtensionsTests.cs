/*
 * Checks that HandleCollectionChanged, fed each CollectionChanged event of an
 * ObservableCollection, keeps a separate List equal to its source through add, insert, move in
 * both directions, replace, remove and clear.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Valmebex.Collections;
using Xunit;

namespace SydeRex.Tests.Base
{
    public class CollectionExtensionsTests
    {
        [Fact]
        public void MirrorFollowsEveryKindOfChange()
        {
            var source = new ObservableCollection<string> { "a", "b" };
            var mirror = new List<string>(source);
            // The mirror starts as a copy, so each event only has to replay its one change onto a
            // list already in step.
            source.CollectionChanged += (s, e) => mirror.HandleCollectionChanged(e);

            source.Add("c");
            source.Insert(0, "z");
            Assert.Equal(source, mirror);
            source.Move(0, 2);
            Assert.Equal(source, mirror);
            source.Move(3, 1);
            Assert.Equal(source, mirror);
            source[1] = "y";
            Assert.Equal(source, mirror);
            source.RemoveAt(2);
            Assert.Equal(source, mirror);
            source.Clear();
            Assert.Empty(mirror);
        }
    }
}
