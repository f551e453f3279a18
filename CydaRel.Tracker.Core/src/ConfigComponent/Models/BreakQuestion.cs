using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CydaRel.Tracker.Core.ConfigComponent.Models
{
    /// <summary>
    /// A question asked when the user picks a break reason (the reason's QuestionJson holds a list of them). A
    /// descriptive question takes a typed answer, the others one of their options. Answering raises PropertyChanged,
    /// so a form can tell when all its questions are answered.
    /// </summary>
    public class BreakQuestion : INotifyPropertyChanged
    {
        private BreakQuestionOption _selectedOption;
        private string _answer;

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid? Id { get; set; }

        public string Question { get; set; }

        public bool IsDescriptive { get; set; }

        public List<BreakQuestionOption> Options { get; set; } = new List<BreakQuestionOption>();

        public BreakQuestionOption SelectedOption
        {
            get => _selectedOption;
            set
            {
                _selectedOption = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedOption)));
            }
        }

        public string Answer
        {
            get => _answer;
            set
            {
                _answer = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Answer)));
            }
        }
    }
}
