using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrireRel.Model
{
    /// <summary>
    /// 考次统计信息
    /// </summary>
    public class ExamStatistic
    {
        /// <summary>
        /// Json.NET needs this parameterless constructor to build the object before setting
        /// properties. LimitedMin reads and writes the JSON key "LimiteMin", not its own name, so
        /// renaming the attribute breaks existing payloads. The counts and scores are not checked
        /// against each other or against TotalNum.
        /// </summary>
        public ExamStatistic()
        {

        }
        /// <summary>
        /// 考次Id
        /// </summary>
        public int ExamId { get; set; }

        /// <summary>
        /// 考次名称
        /// </summary>
        public string ExamName { get; set; }

        /// <summary>
        /// 测试时长
        /// </summary>
        [JsonProperty(PropertyName ="LimiteMin")]
        public int LimitedMin { get; set; }

        /// <summary>
        /// 测试总分
        /// </summary>
        public double TotalScore { get; set; }

        /// <summary>
        /// 平均分
        /// </summary>
        public double AvgScore { get; set; }

        /// <summary>
        /// 考试总人数
        /// </summary>
        public int TotalNum { get; set; }

        /// <summary>
        /// 优秀人数
        /// </summary>
        public int YxNum { get; set; }

        /// <summary>
        /// 及格人数
        /// </summary>
        public int JgNum { get; set; }

        /// <summary>
        /// 不及格人数
        /// </summary>
        public int BjgNum { get; set; }

        /// <summary>
        /// 优秀、及格、不及格人数占总人数的百分比 (0 when TotalNum is 0)
        /// </summary>
        public double DistinctionNumberPer { get { return Percent(YxNum); } }

        public double PassNumberPer { get { return Percent(JgNum); } }

        public double FailNumberPer { get { return Percent(BjgNum); } }

        /// <summary>
        /// 各题型每题的正确率 (the teacher's statistics; a student's have none)
        /// </summary>
        public List<ExamDetailStatisticsGroup> ExamGroups { get; set; }

        private double Percent(int number)
        {
            return TotalNum == 0 ? 0 : number * 100.0 / TotalNum;
        }
    }
}
