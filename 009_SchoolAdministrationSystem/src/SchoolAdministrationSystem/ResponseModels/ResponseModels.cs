/*
 * Stored and returned shapes. The services add, update and query Admission and ClassSubject rows
 * through SchoolContext tables and return them as response data. ClassCurr and SubjectCurr are
 * read as lookups: the first confirms a class and supplies its name, the second lists a class's
 * subjects as options.
 */
using System;
using PelvoNia.EntityFramework.Attributes;

namespace SchoolAdministrationSystem.ResponseModels
{
    // One model a contract in Interface/, named after it; members are written where a screen or service reads them.
    public class Admission
    {
        /// <summary>
        /// String primary key for the entity mapping; Add fills it with "ADM" followed by a Guid in
        /// "N" format, 32 hex digits with no dashes.
        /// </summary>
        [Key(Name = KeyName.Primary, Type = KeyType.String)]
        public string AdmissionID { get; set; }
        public string ClassID { get; set; }
        public string ClassName { get; set; }
        public string FullName { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public DateTime DateOfBirth { get; set; }
        public string Gender { get; set; }
        public string EnrollmentType { get; set; }
        /// <summary>
        /// Pending when added; GetStats counts only Pending, Rejected and Accepted, so a row with
        /// any other value is in none of its counts.
        /// </summary>
        public string Status { get; set; }
        public string Disability { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        /// <summary>
        /// Set from the server's local clock at add time and never taken from the request.
        /// </summary>
        public DateTime CreatedAt { get; set; }
    }
    public class Attendance { }
    public class ClassCurr
    {
        /// <summary>
        /// Matched against the posted ClassID when a subject is assigned, both to confirm the class
        /// exists and to supply ClassSubject.ClassName.
        /// </summary>
        public string ClassID { get; set; }
        public string Name { get; set; }
    }
    public class ClassRoom { }
    public class ClassSubject
    {
        /// <summary>
        /// String primary key, filled by _add with "CS" followed by a Guid in "N" format.
        /// </summary>
        [Key(Name = KeyName.Primary, Type = KeyType.String)]
        public string Id { get; set; }
        public string ClassID { get; set; }
        /// <summary>
        /// A copy of ClassCurr.Name taken when the subject is assigned; update does not touch it.
        /// </summary>
        public string ClassName { get; set; }
        public string SubjectID { get; set; }
        public string Name { get; set; }
        public string TeacherID { get; set; }
        public string TeacherName { get; set; }
        /// <summary>
        /// Active when added; _getstats counts only Active and Disabled.
        /// </summary>
        public string Status { get; set; }
        public DateTime CreatedAt { get; set; }
    }
    public class ClassTeacher { }
    public class Event { }
    public class Exam { }
    public class ExamResult { }
    public class IDCard { }
    public class LessonPlan { }
    public class Message { }
    public class Parent { }
    public class Participation { }
    public class Recruitment { }
    public class SchoolActivities { }
    public class Schools { }
    public class Setting { }
    public class Staff { }
    public class StaffAttendance { }
    public class Student { }
    public class SubjectCurr
    {
        /// <summary>
        /// Becomes the option value in ClassSubjectService.GetSubject, with Name as the option
        /// text.
        /// </summary>
        public string SubjectID { get; set; }
        public string ClassID { get; set; }
        public string Name { get; set; }
    }
    public class Submission { }
    public class Teacher
    {
        public string TeacherID { get; set; }
        public string FullName { get; set; }
    }
}
