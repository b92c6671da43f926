/*
 * Turns strings that carry text positions into typed descriptions of program elements, with one
 * nested class for each kind listed in RobObjectChildType. Each constructor takes the whole input
 * string and collects every brace group of four unsigned integers with GetMatchCollection. It then
 * passes each match's text through UnpackTextRange to build a TextRange and assigns the results to
 * its fields strictly by position. The shared base class records which kind was built, so a caller
 * can check RobObjectType before casting. Both helpers use the same pattern, so the text of any
 * match that GetMatchCollection finds always matches again in UnpackTextRange.
 */
using System;

using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// Holds no state of its own and only groups the element classes with two private static
    /// helpers. Every nested class can call these helpers because a nested type can see its
    /// enclosing type's private members.
    /// </summary>
    public class RobObjectChildren
    {
        /// <summary>
        /// Decode textrange string produced by RAPIDServices 1.50.1484 and later.
        /// </summary>
        /// <param name="value"></param>
        static TextRange UnpackTextRange(string value)
        {
            // find first occurance of a text range within input string using regular expression.
            Match m = Regex.Match(value, @"(?<range>{(?<startLine>\d+),(?<startColumn>\d+),(?<endLine>\d+),(?<endColumn>\d+)})");
            if (m.Success)
                return new TextRange(int.Parse(m.Groups["startLine"].Value), int.Parse(m.Groups["startColumn"].Value), int.Parse(m.Groups["endLine"].Value), int.Parse(m.Groups["endColumn"].Value));
            else
                throw new Exception("Unpackpublic TextRange failed due to bad data. value ='" + value + "'");
        }

        /// <summary>
        /// Base of all child objects.
        /// </summary>
        public class ObjectChildBase
        {
            /// <summary>
            /// Assigned once in the constructor, and the private setter stops code outside this
            /// class from changing it later. This keeps the tag in step with the concrete subclass
            /// for the object's whole life.
            /// </summary>
            public RobObjectChildType RobObjectType { get; private set; }

            /// <summary>
            /// Every subclass in this file passes its own matching enum member here, so the tag and
            /// the runtime type of each object agree.
            /// </summary>
            public ObjectChildBase(RobObjectChildType type)
            {
                RobObjectType = type;
            }
        }

        /// <summary>
        /// Defines the type of the child.
        /// </summary>
        public enum RobObjectChildType
        {
            /// <summary>
            /// The numbers are explicit, so any cast from an int to this enum, or any member stored
            /// as a number, depends on them; renumbering a member changes which kind such a number
            /// means. Zero is also the default value of the enum, so an unset RobObjectChildType
            /// reads as None.
            /// </summary>
            None = 0,
            Module = 1,
            ConstantDeclaration = 2,
            VariableDeclaration = 3,
            PersistentDeclaration = 4,
            FunctionDeclaration = 5,
            ProcedureDeclaration = 6,
            TrapDeclaration = 7,
            RequiredParameter = 8,
            OptionalParameter = 9,
            AlternativeParameter = 10,
            LabelStatement = 11,
            ReturnStatement = 12,
            RaiseStatement = 13,
            ConnectStatement = 14,
            GotoStatement = 15,
            AssignmentStatement = 16,
            IfStatement = 17,
            CompactIfStatement = 18,
            WhileStatement = 19,
            ForStatement = 20,
            TestStatement = 21,
            ProcedureCallStatement = 22,
            ElseifStatementPart = 23,
            CaseStatementPart = 24,
            RequiredArgument = 25,
            OptionalArgument = 26,
            ProcedureEvaluateAndCall = 27,
            AliasTypeDeclaration = 28,
            RecordDeclaration = 29,
            RecordComponentDeclaration = 30,
        }

        /// <summary>
        /// No object.
        /// </summary>
        public class None : ObjectChildBase
        {
            /// <summary>
            /// The input string is ignored, so no pattern runs and nothing in this constructor can
            /// throw. The constructor takes a string only to keep the same shape as the other
            /// element classes.
            /// </summary>
            public None(string value)
                : base(RobObjectChildType.None)
            {
            }
        }

        /// <summary>
        /// Module
        /// </summary>
        public class Module : ObjectChildBase
        {
            /// <summary>
            /// Every field starts as null, but the constructor assigns all nine and UnpackTextRange
            /// either returns a new TextRange or throws. A Module that finishes construction
            /// therefore never holds a null range.
            /// </summary>
            public TextRange Name = null;
            public TextRange SystemAttribute = null;
            public TextRange NostepinAttribute = null;
            public TextRange ViewonlyAttribute = null;
            public TextRange ReadonlyAttribute = null;
            public TextRange TypeDefinitions = null;
            public TextRange DataDeclarations = null;
            public TextRange RoutineDeclarations = null;
            public TextRange End = null;

            /// <summary>
            /// Needs at least nine brace groups in value, and mc[0] through mc[8] map in order to
            /// Name through End. With fewer groups, indexing the MatchCollection throws
            /// ArgumentOutOfRangeException; any groups past the ninth are ignored.
            /// </summary>
            public Module(string value)
                : base(RobObjectChildType.Module)
            {
                // Matches are found left to right without overlap, so the order of the fields
                // follows the order in which the groups appear in the string, whatever text lies
                // between them.
                MatchCollection mc = GetMatchCollection(value);

                Name = UnpackTextRange(mc[0].Value);
                SystemAttribute = UnpackTextRange(mc[1].Value);
                NostepinAttribute = UnpackTextRange(mc[2].Value);
                ViewonlyAttribute = UnpackTextRange(mc[3].Value);
                ReadonlyAttribute = UnpackTextRange(mc[4].Value);
                TypeDefinitions = UnpackTextRange(mc[5].Value);
                DataDeclarations = UnpackTextRange(mc[6].Value);
                RoutineDeclarations = UnpackTextRange(mc[7].Value);
                End = UnpackTextRange(mc[8].Value);
            }
        }

        /// <summary>
        /// Constant Declaration statement.
        /// </summary>
        public class ConstantDeclaration : ObjectChildBase
        {
            public TextRange Local = null;
            public TextRange Type = null;
            public TextRange Name = null;
            public TextRange ExpressionList = null;
            public TextRange Expression = null;

            /// <summary>
            /// Needs five groups, read in the order Local, Type, Name, ExpressionList, Expression.
            /// VariableDeclaration and PersistentDeclaration use the same count and order.
            /// </summary>
            public ConstantDeclaration(string value)
                : base(RobObjectChildType.ConstantDeclaration)
            {
                MatchCollection mc = GetMatchCollection(value);

                Local = UnpackTextRange(mc[0].Value);
                Type = UnpackTextRange(mc[1].Value);
                Name = UnpackTextRange(mc[2].Value);
                ExpressionList = UnpackTextRange(mc[3].Value);
                Expression = UnpackTextRange(mc[4].Value);
            }
        }

        /// <summary>
        /// Variable Declaration statement.
        /// </summary>
        public class VariableDeclaration : ObjectChildBase
        {
            public TextRange Local = null;
            public TextRange Type = null;
            public TextRange Name = null;
            public TextRange ExpressionList = null;
            public TextRange Expression = null;

            /// <summary>
            /// Same five-group layout as ConstantDeclaration; swapping any two assignments would
            /// silently give fields the wrong spans, since nothing checks the ranges themselves.
            /// </summary>
            public VariableDeclaration(string value)
                : base(RobObjectChildType.VariableDeclaration)
            {
                MatchCollection mc = GetMatchCollection(value);

                Local = UnpackTextRange(mc[0].Value);
                Type = UnpackTextRange(mc[1].Value);
                Name = UnpackTextRange(mc[2].Value);
                ExpressionList = UnpackTextRange(mc[3].Value);
                Expression = UnpackTextRange(mc[4].Value);
            }
        }

        /// <summary>
        /// Persistent Declaration statement.
        /// </summary>
        public class PersistentDeclaration : ObjectChildBase
        {
            public TextRange Local = null;
            public TextRange Type = null;
            public TextRange Name = null;
            public TextRange ExpressionList = null;
            public TextRange Expression = null;

            /// <summary>
            /// Same five-group layout as the other two declaration kinds. A string with four groups
            /// throws at mc[4].
            /// </summary>
            public PersistentDeclaration(string value)
                : base(RobObjectChildType.PersistentDeclaration)
            {
                MatchCollection mc = GetMatchCollection(value);

                Local = UnpackTextRange(mc[0].Value);
                Type = UnpackTextRange(mc[1].Value);
                Name = UnpackTextRange(mc[2].Value);
                ExpressionList = UnpackTextRange(mc[3].Value);
                Expression = UnpackTextRange(mc[4].Value);
            }
        }

        /// <summary>
        /// Function Declaration statement.
        /// </summary>
        public class FunctionDeclaration : ObjectChildBase
        {
            public TextRange Local = null;
            public TextRange Type = null;
            public TextRange Name = null;
            public TextRange ParameterDeclarations = null;
            public TextRange DataDeclarations = null;
            public TextRange Statements = null;
            public TextRange ErrorStatements = null;
            public TextRange UndoStatements = null;
            public TextRange End = null;

            /// <summary>
            /// Needs nine groups. Type sits at index 1, so the parameter, data, statement, error,
            /// undo and end ranges occupy indexes 3 to 8.
            /// </summary>
            public FunctionDeclaration(string value)
                : base(RobObjectChildType.FunctionDeclaration)
            {
                MatchCollection mc = GetMatchCollection(value);

                Local = UnpackTextRange(mc[0].Value);
                Type = UnpackTextRange(mc[1].Value);
                Name = UnpackTextRange(mc[2].Value);
                ParameterDeclarations = UnpackTextRange(mc[3].Value);
                DataDeclarations = UnpackTextRange(mc[4].Value);
                Statements = UnpackTextRange(mc[5].Value);
                ErrorStatements = UnpackTextRange(mc[6].Value);
                UndoStatements = UnpackTextRange(mc[7].Value);
                End = UnpackTextRange(mc[8].Value);
            }
        }

        /// <summary>
        /// Procedure Declaration statement.
        /// </summary>
        public class ProcedureDeclaration : ObjectChildBase
        {
            public TextRange Local = null;
            public TextRange Name = null;
            public TextRange ParameterDeclarations = null;
            public TextRange DataDeclarations = null;
            public TextRange Statements = null;
            public TextRange BackwardStatements = null;
            public TextRange ErrorStatements = null;
            public TextRange UndoStatements = null;
            public TextRange End = null;

            /// <summary>
            /// Needs nine groups. Because there is no Type, Name moves to index 1, and
            /// BackwardStatements takes index 5 between Statements and ErrorStatements.
            /// </summary>
            public ProcedureDeclaration(string value)
                : base(RobObjectChildType.ProcedureDeclaration)
            {
                MatchCollection mc = GetMatchCollection(value);

                Local = UnpackTextRange(mc[0].Value);
                Name = UnpackTextRange(mc[1].Value);
                ParameterDeclarations = UnpackTextRange(mc[2].Value);
                DataDeclarations = UnpackTextRange(mc[3].Value);
                Statements = UnpackTextRange(mc[4].Value);
                BackwardStatements = UnpackTextRange(mc[5].Value);
                ErrorStatements = UnpackTextRange(mc[6].Value);
                UndoStatements = UnpackTextRange(mc[7].Value);
                End = UnpackTextRange(mc[8].Value);
            }
        }

        /// <summary>
        /// Trap Declaration statement.
        /// </summary>
        public class TrapDeclaration : ObjectChildBase
        {
            public TextRange Local = null;
            public TextRange Name = null;
            public TextRange DataDeclarations = null;
            public TextRange Statements = null;
            public TextRange ErrorStatements = null;
            public TextRange UndoStatements = null;
            public TextRange End = null;

            /// <summary>
            /// Needs seven groups. With neither Type nor ParameterDeclarations, Name is at index 1
            /// and End at index 6.
            /// </summary>
            public TrapDeclaration(string value)
                : base(RobObjectChildType.TrapDeclaration)
            {
                MatchCollection mc = GetMatchCollection(value);

                Local = UnpackTextRange(mc[0].Value);
                Name = UnpackTextRange(mc[1].Value);
                DataDeclarations = UnpackTextRange(mc[2].Value);
                Statements = UnpackTextRange(mc[3].Value);
                ErrorStatements = UnpackTextRange(mc[4].Value);
                UndoStatements = UnpackTextRange(mc[5].Value);
                End = UnpackTextRange(mc[6].Value);
            }
        }

        /// <summary>
        /// Required Parameter.
        /// </summary>
        public class RequiredParameter : ObjectChildBase
        {
            public TextRange Var = null;
            public TextRange Pers = null;
            public TextRange Inout = null;
            public TextRange Type = null;
            public TextRange Name = null;
            public TextRange Dim = null;

            /// <summary>
            /// Needs six groups, read in the order Var, Pers, Inout, Type, Name, Dim;
            /// AlternativeParameter reads the same six in the same order.
            /// </summary>
            public RequiredParameter(string value)
                : base(RobObjectChildType.RequiredParameter)
            {
                MatchCollection mc = GetMatchCollection(value);

                Var = UnpackTextRange(mc[0].Value);
                Pers = UnpackTextRange(mc[1].Value);
                Inout = UnpackTextRange(mc[2].Value);
                Type = UnpackTextRange(mc[3].Value);

                Name = UnpackTextRange(mc[4].Value);
                Dim = UnpackTextRange(mc[5].Value);
            }
        }

        /// <summary>
        /// Optional Parameter
        /// </summary>
        public class OptionalParameter : ObjectChildBase
        {
            public TextRange ParameterDeclarations = null;

            /// <summary>
            /// Reads only the first group, so a string with several groups keeps just the leftmost
            /// one, and a string with none throws.
            /// </summary>
            public OptionalParameter(string value)
                : base(RobObjectChildType.OptionalParameter)
            {
                MatchCollection mc = GetMatchCollection(value);

                ParameterDeclarations = UnpackTextRange(mc[0].Value);
            }
        }

        /// <summary>
        /// Alternative Parameter.
        /// </summary>
        public class AlternativeParameter : ObjectChildBase
        {
            public TextRange Var = null;
            public TextRange Pers = null;
            public TextRange Inout = null;
            public TextRange Type = null;
            public TextRange Name = null;
            public TextRange Dim = null;

            /// <summary>
            /// Same six-group layout as RequiredParameter. The two classes differ only in the tag
            /// passed to the base class.
            /// </summary>
            public AlternativeParameter(string value)
                : base(RobObjectChildType.AlternativeParameter)
            {
                MatchCollection mc = GetMatchCollection(value);

                Var = UnpackTextRange(mc[0].Value);
                Pers = UnpackTextRange(mc[1].Value);
                Inout = UnpackTextRange(mc[2].Value);
                Type = UnpackTextRange(mc[3].Value);
                Name = UnpackTextRange(mc[4].Value);
                Dim = UnpackTextRange(mc[5].Value);
            }
        }

        /// <summary>
        /// Label Statement.
        /// </summary>
        public class LabelStatement : ObjectChildBase
        {
            public TextRange Name = null;

            /// <summary>
            /// Needs one group, and all later groups are ignored.
            /// </summary>
            public LabelStatement(string value)
                : base(RobObjectChildType.LabelStatement)
            {
                MatchCollection mc = GetMatchCollection(value);

                Name = UnpackTextRange(mc[0].Value);
            }
        }

        /// <summary>
        /// Return Statement.
        /// </summary>
        public class ReturnStatement : ObjectChildBase
        {
            public TextRange Expression = null;

            /// <summary>
            /// Needs one group, taken as the span of the returned expression.
            /// </summary>
            public ReturnStatement(string value)
                : base(RobObjectChildType.ReturnStatement)
            {
                MatchCollection mc = GetMatchCollection(value);

                Expression = UnpackTextRange(mc[0].Value);
            }
        }

        /// <summary>
        /// Raise Statement.
        /// </summary>
        public class RaiseStatement : ObjectChildBase
        {
            public TextRange Expression = null;

            /// <summary>
            /// Needs one group, in the same way as ReturnStatement.
            /// </summary>
            public RaiseStatement(string value)
                : base(RobObjectChildType.RaiseStatement)
            {
                MatchCollection mc = GetMatchCollection(value);

                Expression = UnpackTextRange(mc[0].Value);
            }
        }

        /// <summary>
        /// Connect Statement.
        /// </summary>
        public class ConnectStatement : ObjectChildBase
        {
            public TextRange DataObjectReference = null;
            public TextRange ObjectNameReference = null;

            /// <summary>
            /// Needs two groups: the first is DataObjectReference and the second is
            /// ObjectNameReference.
            /// </summary>
            public ConnectStatement(string value)
                : base(RobObjectChildType.ConnectStatement)
            {
                MatchCollection mc = GetMatchCollection(value);

                DataObjectReference = UnpackTextRange(mc[0].Value);
                ObjectNameReference = UnpackTextRange(mc[1].Value);
            }
        }

        /// <summary>
        /// Goto Statement.
        /// </summary>
        public class GotoStatement : ObjectChildBase
        {
            public TextRange ObjectNameReference = null;

            /// <summary>
            /// Needs one group for the referenced name.
            /// </summary>
            public GotoStatement(string value)
                : base(RobObjectChildType.GotoStatement)
            {
                MatchCollection mc = GetMatchCollection(value);

                ObjectNameReference = UnpackTextRange(mc[0].Value);
            }
        }

        /// <summary>
        /// Assignment Statement.
        /// </summary>
        public class AssignmentStatement : ObjectChildBase
        {
            public TextRange DataObjectReference = null;
            public TextRange ObjectNameReference = null;

            /// <summary>
            /// Needs two groups, with the same field names and order as ConnectStatement.
            /// </summary>
            public AssignmentStatement(string value)
                : base(RobObjectChildType.AssignmentStatement)
            {
                MatchCollection mc = GetMatchCollection(value);

                DataObjectReference = UnpackTextRange(mc[0].Value);
                ObjectNameReference = UnpackTextRange(mc[1].Value);
            }
        }

        /// <summary>
        /// If Statement.
        /// </summary>
        public class IfStatement : ObjectChildBase
        {
            public TextRange Expression = null;
            public TextRange ThenStatements = null;
            public TextRange ElseIfThenStatements = null;
            public TextRange ElseStatements = null;
            public TextRange End = null;

            /// <summary>
            /// Needs five groups, read in the order Expression, ThenStatements,
            /// ElseIfThenStatements, ElseStatements, End.
            /// </summary>
            public IfStatement(string value)
                : base(RobObjectChildType.IfStatement)
            {
                MatchCollection mc = GetMatchCollection(value);

                Expression = UnpackTextRange(mc[0].Value);
                ThenStatements = UnpackTextRange(mc[1].Value);
                ElseIfThenStatements = UnpackTextRange(mc[2].Value);
                ElseStatements = UnpackTextRange(mc[3].Value);
                End = UnpackTextRange(mc[4].Value);
            }
        }

        /// <summary>
        /// Compact If Statement.
        /// </summary>
        public class CompactIfStatement : ObjectChildBase
        {
            public TextRange Expression = null;
            public TextRange Statement = null;

            /// <summary>
            /// Needs two groups: the condition first, then the single controlled statement.
            /// </summary>
            public CompactIfStatement(string value)
                : base(RobObjectChildType.CompactIfStatement)
            {
                MatchCollection mc = GetMatchCollection(value);

                Expression = UnpackTextRange(mc[0].Value);
                Statement = UnpackTextRange(mc[1].Value);
            }
        }

        /// <summary>
        /// While Statement.
        /// </summary>
        public class WhileStatement : ObjectChildBase
        {
            public TextRange Expression = null;
            public TextRange Statements = null;
            public TextRange End = null;

            /// <summary>
            /// Needs three groups: the condition, the body and End.
            /// </summary>
            public WhileStatement(string value)
                : base(RobObjectChildType.WhileStatement)
            {
                MatchCollection mc = GetMatchCollection(value);

                Expression = UnpackTextRange(mc[0].Value);
                Statements = UnpackTextRange(mc[1].Value);
                End = UnpackTextRange(mc[2].Value);
            }
        }

        /// <summary>
        /// For Statement.
        /// </summary>
        public class ForStatement : ObjectChildBase
        {
            public TextRange Name = null;
            public TextRange ForExpresion = null;
            public TextRange ToExpression = null;
            public TextRange StepExpression = null;
            public TextRange Statements = null;
            public TextRange End = null;

            /// <summary>
            /// Needs six groups, read in the order Name, ForExpresion, ToExpression,
            /// StepExpression, Statements, End.
            /// </summary>
            public ForStatement(string value)
                : base(RobObjectChildType.ForStatement)
            {
                MatchCollection mc = GetMatchCollection(value);

                Name = UnpackTextRange(mc[0].Value);
                ForExpresion = UnpackTextRange(mc[1].Value);
                ToExpression = UnpackTextRange(mc[2].Value);
                StepExpression = UnpackTextRange(mc[3].Value);
                Statements = UnpackTextRange(mc[4].Value);
                End = UnpackTextRange(mc[5].Value);
            }
        }

        /// <summary>
        /// Test Statement.
        /// </summary>
        public class TestStatement : ObjectChildBase
        {
            public TextRange Expression = null;
            public TextRange CaseStatements = null;
            public TextRange Statements = null;
            public TextRange End = null;

            /// <summary>
            /// Needs four groups: Expression, CaseStatements, Statements, then End.
            /// </summary>
            public TestStatement(string value)
                : base(RobObjectChildType.TestStatement)
            {
                MatchCollection mc = GetMatchCollection(value);

                Expression = UnpackTextRange(mc[0].Value);
                CaseStatements = UnpackTextRange(mc[1].Value);
                Statements = UnpackTextRange(mc[2].Value);
                End = UnpackTextRange(mc[3].Value);
            }
        }

        /// <summary>
        /// Procedure Call Statement.
        /// </summary>
        public class ProcedureCallStatement : ObjectChildBase
        {
            public TextRange ObjectNameReference = null;
            public TextRange args = null;

            /// <summary>
            /// Needs two groups: the called name first, then args.
            /// </summary>
            public ProcedureCallStatement(string value)
                : base(RobObjectChildType.ProcedureCallStatement)
            {
                MatchCollection mc = GetMatchCollection(value);

                ObjectNameReference = UnpackTextRange(mc[0].Value);
                args = UnpackTextRange(mc[1].Value);
            }
        }

        /// <summary>
        /// Else if Statement part.
        /// </summary>
        public class ElseifStatementPart : ObjectChildBase
        {
            public TextRange Expression = null;
            public TextRange Statements = null;

            /// <summary>
            /// Needs two groups: the condition first, then its statements.
            /// </summary>
            public ElseifStatementPart(string value)
                : base(RobObjectChildType.ElseifStatementPart)
            {
                MatchCollection mc = GetMatchCollection(value);

                Expression = UnpackTextRange(mc[0].Value);
                Statements = UnpackTextRange(mc[1].Value);
            }
        }

        /// <summary>
        /// Case Statement part.
        /// </summary>
        public class CaseStatementPart : ObjectChildBase
        {
            public TextRange Expressions = null;
            public TextRange Statements = null;

            /// <summary>
            /// Needs two groups: Expressions first, then Statements.
            /// </summary>
            public CaseStatementPart(string value)
                : base(RobObjectChildType.CaseStatementPart)
            {
                MatchCollection mc = GetMatchCollection(value);

                Expressions = UnpackTextRange(mc[0].Value);
                Statements = UnpackTextRange(mc[1].Value);
            }
        }

        /// <summary>
        /// Required Argument.
        /// </summary>
        public class RequiredArgument : ObjectChildBase
        {
            public TextRange ObjectNameReference = null;
            public TextRange Expression = null;

            /// <summary>
            /// Needs two groups: ObjectNameReference first, then Expression.
            /// </summary>
            public RequiredArgument(string value)
                : base(RobObjectChildType.RequiredArgument)
            {
                MatchCollection mc = GetMatchCollection(value);

                ObjectNameReference = UnpackTextRange(mc[0].Value);
                Expression = UnpackTextRange(mc[1].Value);
            }
        }

        /// <summary>
        /// Optional Argument.
        /// </summary>
        public class OptionalArgument : ObjectChildBase
        {
            public TextRange ObjectNameReference = null;
            public TextRange Expression = null;
            public TextRange DataObjectReference = null;

            /// <summary>
            /// Needs three groups, adding DataObjectReference at index 2 after the two used by
            /// RequiredArgument.
            /// </summary>
            public OptionalArgument(string value)
                : base(RobObjectChildType.OptionalArgument)
            {
                MatchCollection mc = GetMatchCollection(value);

                ObjectNameReference = UnpackTextRange(mc[0].Value);
                Expression = UnpackTextRange(mc[1].Value);
                DataObjectReference = UnpackTextRange(mc[2].Value);
            }
        }

        /// <summary>
        /// Procedure Evaluate And Call statement.
        /// </summary>
        public class ProcedureEvaluateAndCall : ObjectChildBase
        {
            public TextRange Expression = null;
            public TextRange args = null;

            /// <summary>
            /// Needs two groups, read in the order Expression, args.
            /// </summary>
            public ProcedureEvaluateAndCall(string value)
                : base(RobObjectChildType.ProcedureEvaluateAndCall)
            {
                MatchCollection mc = GetMatchCollection(value);

                Expression = UnpackTextRange(mc[0].Value);
                args = UnpackTextRange(mc[1].Value);
            }
        }

        /// <summary>
        /// Alias Type Declaration statement.
        /// </summary>
        public class AliasTypeDeclaration : ObjectChildBase
        {
            public TextRange Local = null;
            public TextRange Type = null;
            public TextRange Name = null;

            /// <summary>
            /// Needs three groups, read in the order Local, Type, Name.
            /// </summary>
            public AliasTypeDeclaration(string value)
                : base(RobObjectChildType.AliasTypeDeclaration)
            {
                MatchCollection mc = GetMatchCollection(value);

                Local = UnpackTextRange(mc[0].Value);
                Type = UnpackTextRange(mc[1].Value);
                Name = UnpackTextRange(mc[2].Value);
            }
        }

        /// <summary>
        /// Record Declaration statement.
        /// </summary>
        public class RecordDeclaration : ObjectChildBase
        {
            public TextRange Local = null;
            public TextRange Name = null;
            public TextRange rcps = null;
            public TextRange End = null;

            /// <summary>
            /// Needs four groups, read in the order Local, Name, rcps, End.
            /// </summary>
            public RecordDeclaration(string value)
                : base(RobObjectChildType.RecordDeclaration)
            {
                MatchCollection mc = GetMatchCollection(value);

                Local = UnpackTextRange(mc[0].Value);
                Name = UnpackTextRange(mc[1].Value);
                rcps = UnpackTextRange(mc[2].Value);
                End = UnpackTextRange(mc[3].Value);
            }
        }

        /// <summary>
        /// Record Component Declaration statement.
        /// </summary>
        public class RecordComponentDeclaration : ObjectChildBase
        {
            public TextRange Type = null;
            public TextRange Name = null;

            /// <summary>
            /// Needs two groups, with Type before Name, which is the reverse of the declaration
            /// classes where Name follows Type after Local.
            /// </summary>
            public RecordComponentDeclaration(string value)
                : base(RobObjectChildType.RecordComponentDeclaration)
            {
                MatchCollection mc = GetMatchCollection(value);

                Type = UnpackTextRange(mc[0].Value);
                Name = UnpackTextRange(mc[1].Value);
            }
        }

        /// <summary>
        /// Returns every non-overlapping match of the same pattern that UnpackTextRange uses, in
        /// left-to-right order. An input without groups gives an empty collection, so the first
        /// index read in any constructor except None throws. A null value makes Regex.Matches throw
        /// ArgumentNullException at once. Otherwise the collection is filled lazily, so a scan that
        /// reaches further than needed only happens when higher indexes are read.
        /// </summary>
        static MatchCollection GetMatchCollection(string value)
        {
            // Text outside the braces, such as separators or labels, is skipped. For example,
            // "x{1,2,3,4}y{5,6,7,8}" gives a collection with Count 2, whose items are "{1,2,3,4}"
            // and "{5,6,7,8}".
            return Regex.Matches(value, @"(?<range>{(?<startLine>\d+),(?<startColumn>\d+),(?<endLine>\d+),(?<endColumn>\d+)})");
        }
    }
}
