using System;
using System.Windows.Input;

namespace BrinoLia.UI.Tools
{
    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other objects
    /// by invoking delegates. The default return value for the CanExecute 
    /// method is 'true.'
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Private Members

        /// <summary>
        /// The delegate which will be called once the command is invoked
        /// </summary>
        Action<object> methodToExecute;

        /// <summary>
        /// Determines wheter or not the command can be executed
        /// </summary>
        Func<bool> canExecuteEvaluator;
        #endregion

        #region Public Events

        /// <summary>
        /// Only RaiseCanExecuteChanged raises this event. It is not tied to
        /// CommandManager.RequerySuggested, so bound controls re-check CanExecute only when
        /// RaiseCanExecuteChanged is called.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        #endregion // Public Events

        #region Constructors

        /// <summary>
        /// Default constructor of the RelayCommand
        /// </summary>
        /// <param name="methodToExecute">The delegate which will be called once the command is invoked</param>
        /// <param name="canExecuteEvaluator">The predicate which determines if the command can be executed</param>
        public RelayCommand(Action<object> methodToExecute, Func<bool> canExecuteEvaluator)
        {
            // Neither delegate is checked here. A null methodToExecute only fails when Execute
            // runs, while a null evaluator means the command can always run.
            this.methodToExecute = methodToExecute;
            this.canExecuteEvaluator = canExecuteEvaluator;
        }

        /// <summary>
        /// Default constructor of the RelayCommand which takes a parameter argument
        /// </summary>
        /// <param name="methodToExecute">The delegate which will be called once the command is invoked</param>
        public RelayCommand(Action<object> methodToExecute) : this(methodToExecute, null) { }

        /// <summary>
        /// Default constructor of the RelayCommand
        /// </summary>
        /// <param name="methodToExecute">The delegate which will be called once the command is invoked</param>
        public RelayCommand(Action methodToExecute) : this(new Action<object>(o => methodToExecute()), null) { }

        /// <summary>
        /// Default constructor of the RelayCommand
        /// </summary>
        /// <param name="methodToExecute">The delegate which will be called once the command is invoked</param>
        /// <param name="canExecuteEvaluator">The predicate which determines if the command can be executed</param>
        public RelayCommand(Action methodToExecute, Func<bool> canExecuteEvaluator) : this(new Action<object>(o => methodToExecute()), canExecuteEvaluator) { }

        #endregion // Constructors

        #region ICommand Members

        /// <summary>
        /// Indicates wether or not the command can be executed
        /// </summary>
        /// <param name="parameter">the paramter</param>
        /// <returns>Returns true if the methodToExecute can be invoked</returns>
        public bool CanExecute(object parameter)
        {
            // The evaluator takes no argument, so the command parameter never affects whether the
            // command can run.
            if (this.canExecuteEvaluator == null)
                return true;
            else
                return this.canExecuteEvaluator();
        }

        /// <summary>
        /// Invokes the wrapped method
        /// </summary>
        /// <param name="parameter">the parameter</param>
        public void Execute(object parameter) 
        {
            // When the command was built from a parameterless Action, the wrapper drops this
            // parameter.
            this.methodToExecute(parameter);
        }

        #endregion // ICommand Members

        /// <summary>
        /// Call this after any state the evaluator reads has changed, or bound controls keep their
        /// old enabled state.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
