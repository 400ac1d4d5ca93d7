/*
 * Each layout test puts Box components of fixed sizes into a Root panel, runs Row or Col layout
 * with settings read from an XML node, and then compares every box's position, row and column
 * through Place. The constructor loads a configuration declaring clock and style with no vars.xml,
 * so their defaults (True and dark) are the values the <if> test sees through Config.Current. The
 * other tests drive the kinetic motion helper step by step and raise events whose actions find a
 * component by its name.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using ThrottleLibrary.Algoritmos;
using ThrottleLibrary.Componentes;
using ThrottleLibrary.Componentes.Events;
using ThrottleLibrary.Componentes.Info;
using ThrottleLibrary.Componentes.Layouts;
using ThrottleLibrary.Componentes.Model;
using ThrottleLibrary.Util;
using Xunit;

namespace ThrottleTests
{
    // How rows and panels place their components (Layouts.Row and Layouts.Col over Row.Columna),
    // what the theme's <if> blocks keep, and an event's action reaching a named object.
    [Collection("Library")]
    public class LayoutTests
    {
        // A root panel with the default skin; the layouts size it.
        class Root : Panel
        {
            Skin skin = new Skin();
            /// <summary>
            /// No container: a Root is the top of the tree it is given to.
            /// </summary>
            public Root() : base(null) { }
            public override Skin Skin { get { return skin; } }
        }

        // A component of a given size.
        class Box : Componente
        {
            /// <summary>
            /// The span goes into rowspan, the number of rows the box takes in a row layout; the
            /// tall box below uses 2.
            /// </summary>
            public Box(Container c, int w, int h, int span = 1) : base(c) { Width = w; Height = h; rowspan = span; }
            public override void Click(Point point, ThrottleWindow mf) { }
        }

        public LayoutTests()
        {
            // Load also resets Config.Current, so every test starts from this configuration.
            LibraryConfigTests.Load("<configuration><variables><var name='clock' default='True' type='boolean' description=''/>"
                + "<var name='style' default='dark' type='combo(dark,light)' description=''/></variables></configuration>", null);
        }

        static XmlNode Node(string xml)
        {
            XmlDocument d = new XmlDocument();
            d.LoadXml(xml);
            return d.DocumentElement;
        }

        /// <summary>
        /// The tuple is X, Y, row, column, in that order.
        /// </summary>
        static (int, int, int, int) Place(AbsComponente c) { return (c.X, c.Y, c.GetRow(), c.GetCol()); }

        [Fact]
        public void RowLayoutFillsEachColumnDownItsRowsThenStartsTheNext()
        {
            Root root = new Root();
            Box a = new Box(root, 10, 10), b = new Box(root, 20, 10), tall = new Box(root, 10, 20, 2), d = new Box(root, 10, 10);
            // The Dummy between a and b takes no place: b lands in row 1 straight after a.
            root.Componentes.AddRange(new AbsComponente[] { a, new Dummy(), b, tall, d });

            Row.LocateRowLayoutComponents(root, new CarruselInfo(Node("<row rows='2' marginX='4' marginY='2'/>"), root));

            Assert.Equal((0, 2, 0, 0), Place(a));
            Assert.Equal((0, 14, 1, 0), Place(b));
            // Two rows tall: it does not fit under b, so it starts the second column.
            Assert.Equal((24, 2, 0, 1), Place(tall));
            Assert.Equal((38, 2, 0, 2), Place(d));
            // With rows=2 and marginY 2, b sits at 2 + 10 + 2 = 14. The first column is as wide as
            // its widest box (b, 20), so the next starts at 20 + 4 = 24 and d at 24 + 10 + 4 = 38.
            // The root comes to 38 + 10 + 4 = 52 wide and 2 + 10 + 2 + 10 + 2 = 26 high.
            Assert.Equal((52, 26), (root.Width, root.Height));
        }

        [Fact]
        public void RowLayoutStartsThePageAfterABreakAndGivesASeparatorItsOwnColumn()
        {
            Root root = new Root();
            // The page width: after a break the next column starts here.
            root.Width = 100;
            Box a = new Box(root, 10, 30), b = new Box(root, 10, 10), c = new Box(root, 10, 10);
            Separator s = new Separator(null, root, "");
            root.Componentes.AddRange(new AbsComponente[] { a, new PageBreaker(), b, s, c });

            Row.LocateRowLayoutComponents(root, new CarruselInfo(Node("<row rows='2' marginX='4' marginY='2' colalignment='middle'/>"), root));

            Assert.Equal((0, 2, 0, 0), Place(a));
            // The break leaves the rest of a's column empty and moves on to x = 100.
            Assert.Equal((100, 2, 0, 1), Place(b));
            Assert.Equal(LinearLayoutDirection.ROW, s.Direction);
            // The separator starts 4 (marginX) after b's 10-wide column at 100, at 114.
            Assert.Equal((114, 0, 31), (s.X, s.Y, s.Height));
            Assert.Equal((118, 2, 0, 2), Place(c));
        }

        [Fact]
        public void ColLayoutWrapsAfterItsColumnsAtBreaksAndUnderSeparators()
        {
            Root root = new Root();
            Box a = new Box(root, 10, 10), b = new Box(root, 30, 10), c = new Box(root, 20, 10), d = new Box(root, 10, 10), e = new Box(root, 10, 10);
            Separator s = new Separator(null, root, "Actions");
            root.Componentes.AddRange(new AbsComponente[] { a, b, c, new PageBreaker(), d, s, e });

            Col.LocateRowLayoutComponents(root, new CarruselInfo(Node("<panel cols='2' marginX='4' marginY='2' colalignment='right'/>"), root));

            Assert.Equal((10, 2, 0, 0), Place(a));
            Assert.Equal((24, 2, 0, 1), Place(b));
            // The first column is as wide as c (20), so with right alignment a, 10 wide, sits at
            // 20 - 10 = 10, and b starts at 20 + 4 = 24.
            Assert.Equal((0, 14, 1, 0), Place(c));
            // The break ends the line after c, so d goes under it.
            Assert.Equal((10, 26, 2, 0), Place(d));
            Assert.Equal(LinearLayoutDirection.WIDGET, s.Direction);
            Assert.Equal((0, 38, 53), (s.X, s.Y, s.Width));
            // e comes below the separator: its Y of 38, marginY 2, then the separator's own
            // height.
            Assert.Equal((10, 40 + s.Height, 3, 0), Place(e));
            // 24 for the second column's start plus b's 30 plus marginX 4.
            Assert.Equal(58, root.Width);
        }

        [Fact]
        public void KineticMotionStopsSoonEitherWay()
        {
            foreach (int to in new[] { 100, -100 })
            {
                KineticBasic k = new KineticBasic();
                // Start and the move come within one millisecond tick.
                uint t = PlatformAPIs.GetTickCount();
                while (PlatformAPIs.GetTickCount() == t) { }
                k.Start(0);
                k.NewPosition(to);
                bool more = true;
                int steps = 0;
                // The cap of 1000 steps keeps a motion that never ends from hanging the test; it
                // then fails on the count.
                while (more && steps < 1000) { k.GetNextPosition(0, out more); steps++; }
                // 70% of the speed is kept each step, and the motion ends below 0.1.
                Assert.True(steps < 50, to + ": " + steps + " steps");
            }
        }

        [Fact]
        public void IfBlocksKeepTheirChildrenOnlyWhenTheirConditionHolds()
        {
            XmlNode row = Node("<row><icon name='a'/><if condition='#@clock#'><icon name='b'/><if condition='#@style#!=dark'><icon name='c'/></if></if>"
                + "<if condition='#@style# == dark'><icon name='d'/></if><if condition='#@missing#'><icon name='e'/></if></row>");

            List<string> names = new List<string>();
            foreach (XmlNode n in FlowStatements.Filter(row.ChildNodes, Config.Current))
                names.Add(n.Attributes["name"].Value);

            // a has no condition; clock is True, so b stays, but style is dark, so the nested c
            // goes; d matches dark; missing is not declared, so e goes.
            Assert.Equal(new[] { "a", "b", "d" }, names);
        }

        [Fact]
        public void AClickRunsItsActionsWithTheEventValues()
        {
            Root target = new Root();
            // The actions' "target:" prefix names this object.
            target.Name = "target";
            // The null is cast so the call picks the ListenerPool overload.
            EventWrapper ew = Event.GetEvents(Node("<icon><event type='click'><action value='target:Set(X,#@x#)'/>"
                + "<action type='object' value='target:Complement(Visible)'/></event></icon>"), (ListenerPool)null);

            Assert.True(ew.Clickable);
            Assert.True(ew.RaiseEvent(Event.EventNames.Click, this, new Dictionary<string, string> { { "x", "7" } }));
            // X takes the event value x of 7; Complement flips Visible from its starting true to
            // false.
            Assert.Equal((7, false), (target.X, target.Visible));
            // Nobody handles a long press, so the caller does its own default.
            Assert.False(ew.RaiseEvent(Event.EventNames.TapAndHold, this));
            target.Dispose();
        }
    }
}
