/*
 * Builds a fixed catalogue of rule types, triggers and rule templates once, in a process-wide
 * singleton whose constructor runs Init. Init must register the rule types before it adds rules,
 * because each rule is attached through GetRuleType, which returns null for a name that is not yet
 * registered. Each trigger pairs its parameter templates with a CheckFunc. The CheckFunc reads
 * runtime facts from the IRunTimeInfoCollection and configured values from the trigger's
 * RuleParaCollection. The rules built here carry only parameter templates and no check logic.
 */
using BradeZo.Items;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Model.Interface
{
    public class RuleGlobal
    {
        /// <summary>
        /// Created by the static initializer, so the catalogue is filled the first time RuleGlobal
        /// is touched.
        /// </summary>
        static RuleGlobal instance = new RuleGlobal();
        public static RuleGlobal Instance { get => instance;  }

        public Global.SafeListObserverable<RuleTrigger> RuleTriggers { get; set; } = new Global.SafeListObserverable<RuleTrigger>();
        public Global.SafeListObserverable<RuleType> RuleTypes { get; set; } = new Global.SafeListObserverable<RuleType>();

        public RuleGlobal()
        {
            Init();
        }

        /// <summary>
        /// Matches the name exactly and returns the first type, or null. Init depends on the two
        /// names registered in RuleTypeInit.
        /// </summary>
        public RuleType GetRuleType(string name)
        {
            return RuleTypes.Where(x => x.Name == name).FirstOrDefault();
        }

        public void RuleTriggerInit()
        {
            var trigger = new RuleTrigger();
            trigger.Name = "在某些站点触发";

            trigger.Paras.AddRange(new RuleParaN[] {
                new RuleParaValue<List<StationView>>(){ Name="触发站点", ControlType=typeof(BradeZo.View.Rule.SelecttedItemContainer) }
            });

            // Reads the station id stored under the runtime key "站点" and resolves it to an
            // IStation through MapAnalysisInfo. It fires when that station is one of the
            // configured stations' models, and returns false when no list is configured.
            trigger.CheckFunc = (runtimes, collection) =>
            {
                var mid = runtimes.Take<int>("站点");
                var positions = collection.Take<List<StationView>>();
                if (positions == null)
                    return false;
                var targetPositions = positions.Select(x => x.Model).Cast<IStation>().ToList();
                if (targetPositions == null)
                    return false;
                var targetPosition = MapAnalysisInfo.Instance[mid];
                if (targetPositions.Contains(targetPosition))
                    return true;
                return false;
            };

            RuleTriggers.Add(trigger);

            trigger = new RuleTrigger();
            trigger.Name = "在某些路径触发";

            trigger.Paras.AddRange(new RuleParaN[] {
                new RuleParaValue<List<IPath>>(){ Name="触发路径", ControlType=typeof(BradeZo.View.Rule.SelecttedItemContainer) }
            });

            trigger.CheckFunc = (runtimes, collection) =>
            {
                // Takes the first runtime entry of type IPath and fires when the configured path
                // list contains it. Contains uses the list's equality, so the same path object, or
                // one equal by its Equals, must be supplied.
                var path = runtimes.Take<IPath>();
                var paths = collection.Take<List<IPath>>();
                if (paths == null)
                    return false;
                var targetPaths = paths.ToList();
                if (targetPaths == null)
                    return false;
                if (targetPaths.Contains(path))
                    return true;
                return false;
            };

            RuleTriggers.Add(trigger);

            trigger = new RuleTrigger();
            trigger.Name = "站点作为目标站点触发";
            trigger.Paras.AddRange(new RuleParaN[] {
                new RuleParaValue<List<StationView>>(){ Name="目标站点", ControlType=typeof(BradeZo.View.Rule.SelecttedItemContainer) }
            });

            trigger.CheckFunc = (runtimes, collection) =>
            {
                // Same logic as the first station trigger, but the station id is read from the
                // runtime key "目标点".
                var mid = runtimes.Take<int>("目标点");
                var positions = collection.Take<List<StationView>>();
                if (positions == null)
                    return false;
                var targetPositions = positions.Select(x => x.Model).Cast<IStation>().ToList();
                if (targetPositions == null)
                    return false;
                var targetPosition = MapAnalysisInfo.Instance[mid];
                if (targetPositions.Contains(targetPosition))
                    return true;
                return false;
            };

            RuleTriggers.Add(trigger);

            trigger = new RuleTrigger();
            trigger.Name = "站点作为起始站点触发";
            trigger.Paras.AddRange(new RuleParaN[] {
                new RuleParaValue<List<StationView>>(){ Name="起始站点", ControlType=typeof(BradeZo.View.Rule.SelecttedItemContainer) }
            });

            trigger.CheckFunc = (runtimes, collection) =>
            {
                // Reads the id from "起始点" instead; otherwise identical to the two station triggers
                // above.
                var mid = runtimes.Take<int>("起始点");
                var positions = collection.Take<List<StationView>>();
                if (positions == null)
                    return false;
                var targetPositions = positions.Select(x => x.Model).Cast<IStation>().ToList();
                if (targetPositions == null)
                    return false;
                var targetPosition = MapAnalysisInfo.Instance[mid];
                if (targetPositions.Contains(targetPosition))
                    return true;
                return false;
            };

            RuleTriggers.Add(trigger);

            trigger = new RuleTrigger();
            trigger.Name = "列表中的AGV触发";
            trigger.Paras.AddRange(new RuleParaN[] {
                new RuleParaValue<List<IAgv>>(){ Name="生效的AGV", ControlType=typeof(BradeZo.View.Rule.MultiComboBoxViewer) }
            });

            trigger.CheckFunc = (runtimes, collection) =>
            {
                // A missing AGV never fires; otherwise the trigger fires when the AGV is in the
                // configured list.
                var agv = runtimes.Take<IAgv>();
                if (agv == null)
                    return false;
                var agvs = collection.Take<List<IAgv>>();
                if (agvs!=null && agvs.Contains(agv))
                    return true;
                return false;
            };

            RuleTriggers.Add(trigger);

            trigger = new RuleTrigger();
            trigger.Name = "特殊的AGV角度触发";
            trigger.Paras.AddRange(new RuleParaN[] {
                new RuleParaValue<double>(){ Name="特殊角度(角度[0-360])", ControlType=typeof(BradeZo.View.Rule.TextBoxInputViewer) },
                new RuleParaValue<double>(){ Name="识别范围(角度[0-360])", ControlType=typeof(BradeZo.View.Rule.TextBoxInputViewer) },
            });

            trigger.CheckFunc = (runtimes, collection) =>
            {
                var agv = runtimes.Take<IAgv>();
                if (agv == null)
                    return false;
                // Both parameters are double, so they are read by name; Take<double>() without a
                // name would always return the first one. The names must match the registration
                // above once trimmed and lower-cased.
                var angle = collection.Take<double>("特殊角度(角度[0-360])");
                var range = collection.Take<double>("识别范围(角度[0-360])");
                // The AGV heading is stored in radians and is converted to degrees before it is
                // compared with the configured angle.
                var agvAngle=Modules.Algorithm.GeometryHelper.RadianToAngle(agv.Radian);
                var differeAngle = Modules.Algorithm.GeometryHelper.StdDiffAngle(agvAngle, angle);
                // The boundary is inclusive. With a range of 10, a difference of exactly 10 still
                // fires and 10.5 does not.
                if (differeAngle <= range)
                    return true;
                return false;
            };

            RuleTriggers.Add(trigger);
        }

        /// <summary>
        /// Registers the two rule types whose names Init later looks up.
        /// </summary>
        public void RuleTypeInit()
        {
            RuleType ruleType = new RuleType();
            ruleType.Name = "导航规则";
            RuleTypes.Add(ruleType);

            ruleType = new RuleType();
            ruleType.Name = "姿态规则";
            RuleTypes.Add(ruleType);
        }

        public void Init()
        {
            // Types must exist before the GetRuleType(...).AddRule calls below; otherwise AddRule
            // would be called on null.
            RuleTypeInit();

            RuleTriggerInit();

            // Each rule gets its own RuleN and its own parameter instances; the variable is only
            // reused as a handle.
            RuleN rule = new RuleN();
            rule.Name = "方向限制";
            rule.Description = "";
            rule.Paras.Add(
                new RuleParaValue<double> { Name = "限制角度", ControlType = typeof(BradeZo.View.Rule.AngleSelecttorViewer) });

            GetRuleType("姿态规则").AddRule(rule);

            rule = new RuleN();
            rule.Name = "必须经过某些站点";
            rule.Description = "";
            rule.Paras.AddRange(new RuleParaN[] {
                new RuleParaValue<List<StationView>>(){ Name="需要经过的站点", ControlType=typeof(BradeZo.View.Rule.SelecttedItemContainer) }
            });

            GetRuleType("导航规则").AddRule(rule);

            rule = new RuleN();
            rule.Name = "必须绕过某些站点";
            rule.Description = "";
            rule.Paras.AddRange(new RuleParaN[] {
                new RuleParaValue<List<StationView>>(){ Name="需要绕过的站点", ControlType=typeof(BradeZo.View.Rule.SelecttedItemContainer) }
            });

            GetRuleType("导航规则").AddRule(rule);

            rule = new RuleN();
            rule.Name = "漂移进入";
            rule.Description = "";
            rule.Paras.AddRange(new RuleParaN[] {
                new RuleParaValue<List<IPath>>(){ Name="需要漂移进入的路径", ControlType=typeof(BradeZo.View.Rule.SelecttedItemContainer) }
            });

            GetRuleType("姿态规则").AddRule(rule);

            rule = new RuleN();
            rule.Name = "不可旋转";
            rule.Description = "";
            // This rule has two list parameters with different element types, so
            // RuleParaCollection.Take<T>() can tell them apart by type alone.
            rule.Paras.AddRange(new RuleParaN[] {
                new RuleParaValue<List<StationView>>(){ Name="不可旋转的站点", ControlType=typeof(BradeZo.View.Rule.SelecttedItemContainer) },
                new RuleParaValue<List<IPath>>(){ Name="不可旋转的路径", ControlType=typeof(BradeZo.View.Rule.SelecttedItemContainer) },
            });

            GetRuleType("姿态规则").AddRule(rule);

            rule = new RuleN();
            rule.Name = "Agv的工作方向，尽量与行驶方向呈多少度角";
            rule.Description = "";
            // Three parameters of three different types. As with the other rules, their Name
            // strings are also the keys used to match saved parameters back on load.
            rule.Paras.AddRange(new RuleParaN[] {
                new RuleParaValue<double>(){ Name="工作方向与行驶方向的夹角", ControlType=typeof(BradeZo.View.Rule.AngleSelecttorViewer) },
                new RuleParaValue<bool>(){ Name="严格执行", ControlType=typeof(BradeZo.View.Rule.CheckBoxViewer) },
                new RuleParaValue<double>(){ Name="权值[0-n]", ControlType=typeof(BradeZo.View.Rule.TextBoxInputViewer) }
                });

            GetRuleType("姿态规则").AddRule(rule);
        }
    }
}
