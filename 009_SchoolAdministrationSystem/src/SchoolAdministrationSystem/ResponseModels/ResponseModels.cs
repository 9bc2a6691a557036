namespace SchoolAdministrationSystem.ResponseModels
{
    // One model a contract in Interface/, named after it; members are written where a screen or service reads them.
    public class Attendance { }
    public class ClassCurr { }
    public class ClassRoom { }
    public class ClassSubject { }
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
    public class SubjectCurr { }
    public class Submission { }
    public class Teacher { }
}
