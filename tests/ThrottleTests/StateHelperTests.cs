/*
 * These tests expand placeholders through ReplaceSpecial and check the text that results. Parent
 * runs every delegate at once on the calling thread and reports no invoke as needed, so a listener
 * pool built on it raises Changed inside Variables.Set, and the change test can count the events
 * straight after each set.
 */
using System;
using System.Collections.Generic;
using ThrottleLibrary.Util;
using Xunit;

namespace ThrottleTests
{
    // The "#$Source,arg,op,oparg#" placeholders that texts and events expand.
    [Collection("Library")]
    public class StateHelperTests
    {
        class Parent : ListenerPool.LPParent
        {
            public void Invoke(Delegate method) { method.DynamicInvoke(); }
            public bool InvokeRequired { get { return false; } }
        }

        public StateHelperTests()
        {
            LibraryConfigTests.Load("<configuration/>", null);
        }

        [Fact]
        public void AnExpressionEvaluatesTheValuesItNests()
        {
            // The inner #$Value,2# expands first, then 2 + 3 * 4 - 1 gives 13.
            Assert.Equal("Total: 13", StateHelper.ReplaceSpecial("Total: #$Expression,#$Value,2#+3*4-1#"));
        }

        [Theory]
        [InlineData("#$Value,37,intervals,10#", "40")]
        [InlineData("#$Value,17,mod,5#", "2")]
        [InlineData("#$Value,3,bool#", "True")]
        [InlineData("#$Value,3,map,(1-One|default-Many)#", "Many")]
        public void OperationsTransformTheValue(string text, string expected)
        {
            Assert.Equal(expected, StateHelper.ReplaceSpecial(text));
        }

        [Fact]
        public void AnExpressionRaisesChangedOnlyWhenItsFormattedValueChanges()
        {
            Variables.Set("StateHelperTests.n", "40");
            List<Changeable> dependencies;
            object text = StateHelper.ReplaceSpecial("#$Expression,#$Variable,StateHelperTests.n#/10,0#", out dependencies, new ListenerPool(new Parent()));
            Assert.Equal("4", text);
            int raised = 0;
            dependencies[0].Changed += delegate { raised++; };

            Variables.Set("StateHelperTests.n", "41");
            // 41 / 10 still formats as 4, the value shown already, so nothing is raised; 50 gives
            // 5 and raises once.
            Assert.Equal(0, raised);
            Variables.Set("StateHelperTests.n", "50");
            Assert.Equal(1, raised);
            Assert.Equal("5", dependencies[0].GetValue());
        }
    }
}
