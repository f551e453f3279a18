/*
 * Holds one rule-evaluation record as a flat row for a SQLite table, with a Guid primary key, so
 * it can be stored and read back. The second constructor copies every property from a
 * WorkTimeMatrixAppModel one by one. ToString writes each of the 20 properties on its own line as
 * "name = value" for logging.
 */
using SQLite;
using System;
using System.Text;
using CydaRel.Tracker.Core.ActivityComponent.Models;

namespace CydaRel.Tracker.Core.DatabaseComponent.DbEntities
{
    public class WorkTimeMatrixDbEntity
    {
        /// <summary>
        /// The primary key must be unique per row. Two entities built from the same app model share
        /// the same Id.
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid RuleId { get; set; }
        public Guid UserId { get; set; }
        public int ConfigurationTypeEnum { get; set; }
        public string ActionMessageToTracker { get; set; }
        public int MinResponseLength { get; set; }
        public DateTime TimeSheetDate { get; set; }
        public string ViolationReason { get; set; }
        public bool Answered { get; set; }
        public bool IsPublished { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ActualValue_StringValue { get; set; }
        /// <summary>
        /// Nullable, so the column can hold NULL when no numeric actual value is set.
        /// </summary>
        public long? ActualValue_IntValue { get; set; }
        public float ExpectedValue { get; set; }
        public bool IsLessThanSelected { get; set; }
        /// <summary>
        /// Nullable, so rows with no selected reason option store NULL.
        /// </summary>
        public Guid? ReasonOptionId { get; set; }  
        /// <summary>
        /// Stored as the enum's underlying integer by sqlite-net, so renumbering the enum members
        /// changes how existing rows are read.
        /// </summary>
        public RuleCategoryEnum RuleCategoryEnum { get; set; }
        public bool isForMail { get; set; }
        public bool isMailSent { get; set; }

        public bool isMailProcessing { get; set; }
        /// <summary>
        /// sqlite-net needs a parameterless constructor to build entities from query results.
        /// </summary>
        public WorkTimeMatrixDbEntity()
        {

        } 
        /// <summary>
        /// Copies field for field. A null model throws a NullReferenceException on the first
        /// access. Any property added here must also be added to the app model and to ToString.
        /// </summary>
        public WorkTimeMatrixDbEntity(ActivityComponent.Models.WorkTimeMatrixAppModel workTimeMatrixAppModel)
        {
            Id = workTimeMatrixAppModel.Id;
            RuleId = workTimeMatrixAppModel.RuleId;
            UserId = workTimeMatrixAppModel.UserId;
            ConfigurationTypeEnum = workTimeMatrixAppModel.ConfigurationTypeEnum;
            ActionMessageToTracker = workTimeMatrixAppModel.ActionMessageToTracker;
            MinResponseLength = workTimeMatrixAppModel.MinResponseLength;
            TimeSheetDate = workTimeMatrixAppModel.TimeSheetDate;
            ViolationReason = workTimeMatrixAppModel.ViolationReason;
            Answered = workTimeMatrixAppModel.Answered;
            IsPublished = workTimeMatrixAppModel.IsPublished;
            CreatedDate = workTimeMatrixAppModel.CreatedDate;
            ActualValue_StringValue = workTimeMatrixAppModel.ActualValue_StringValue;
            ActualValue_IntValue = workTimeMatrixAppModel.ActualValue_IntValue;
            ExpectedValue = workTimeMatrixAppModel.ExpectedValue;
            IsLessThanSelected = workTimeMatrixAppModel.IsLessThanSelected;
            ReasonOptionId = workTimeMatrixAppModel.ReasonOptionId;
            RuleCategoryEnum = workTimeMatrixAppModel.RuleCategoryEnum;
            isForMail = workTimeMatrixAppModel.isForMail;
            isMailSent = workTimeMatrixAppModel.isMailSent;
            isMailProcessing = workTimeMatrixAppModel.isMailProcessing;
        }

        /// <summary>
        /// Null strings and nullable values print as nothing after "= ". DateTime values use the
        /// current culture's format.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine($"Id = {Id}");
            builder.AppendLine($"RuleId = {RuleId}");
            builder.AppendLine($"UserId = {UserId}");
            builder.AppendLine($"ConfigurationTypeEnum = {ConfigurationTypeEnum}");
            builder.AppendLine($"ActionMessageToTracker = {ActionMessageToTracker}");
            builder.AppendLine($"MinResponseLength = {MinResponseLength}");
            builder.AppendLine($"TimeSheetDate = {TimeSheetDate}");
            builder.AppendLine($"ViolationReason = {ViolationReason}");
            builder.AppendLine($"Answered = {Answered}");
            builder.AppendLine($"IsPublished = {IsPublished}");
            builder.AppendLine($"CreatedDate = {CreatedDate}");
            builder.AppendLine($"ActualValue_StringValue = {ActualValue_StringValue}");
            builder.AppendLine($"ActualValue_IntValue = {ActualValue_IntValue}");
            builder.AppendLine($"ExpectedValue = {ExpectedValue}");
            builder.AppendLine($"IsLessThanSelected = {IsLessThanSelected}");
            builder.AppendLine($"ReasonOptionId = {ReasonOptionId}");
            builder.AppendLine($"RuleCategoryEnum = {RuleCategoryEnum}");
            builder.AppendLine($"isForMail = {isForMail}");
            builder.AppendLine($"isMailSent = {isMailSent}");
            builder.AppendLine($"isMailProcessing = {isMailProcessing}");
            return builder.ToString();
        }
    }
}
