/*
 * Collects weak references to every expression created on the current thread while this context is
 * current, so one Dispose can release all their native handles. Expression constructors register
 * themselves through AddToCurrentContext, which does nothing when no live context exists. Each
 * thread has its own current context, and a new context becomes current only if there is none or
 * the old one is dead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BCL {
    public class XPRBexprContext : IDisposable {
        /// <summary>
        /// ThreadStatic gives every thread its own slot, so expressions built on one thread never
        /// join another thread's context.
        /// </summary>
        [ThreadStatic]
        internal static XPRBexprContext currentThreadContext = null;
        private ICollection<WeakReference> expressionRefs;
        private bool isAlive;
        
        public XPRBexprContext()
        {
            isAlive = true;
            // Weak references let expressions that are not in use elsewhere be collected before
            // the context is disposed.
            expressionRefs = new LinkedList<WeakReference>();
            // With a live context already current, this one does not take over, so expressions
            // keep joining the outer context.
            if(currentThreadContext == null ||  !currentThreadContext.isAlive) {
              currentThreadContext = this;
            }
        }
        void System.IDisposable.Dispose() {
          Dispose(true);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~XPRBexprContext() {
	    Dispose(false);
        }
        protected void Dispose(bool disposing) {
            // Only the calling thread's slot is seen here, so from the finalizer thread this check
            // does not clear the slot of the creating thread.
            if (currentThreadContext == this) {
                currentThreadContext = null;
            }
            
            // Set before disposing the expressions, so Add ignores anything registered during the
            // loop.
            isAlive = false;
            // From the finalizer the expressions are left to their own finalizers, since other
            // code may still use them.
            if (!disposing)
                return;
            while(expressionRefs.Any()) {
                var reference = expressionRefs.First();
                expressionRefs.Remove(reference);
                // Dead references are dropped; live targets have their native handles freed.
                if(reference.IsAlive) {
                  XPRBexpr expr = (XPRBexpr)reference.Target;
                    if(expr is not null) {
                        expr.Dispose();
                    }
                }
            }    
        }
        
        internal void Add(XPRBexpr expr)
        {
            if(isAlive) // don't take references if we are being disposed
                expressionRefs.Add(new WeakReference(expr, true));
        }
        
        internal static void AddToCurrentContext(XPRBexpr expr)
        {
            if(currentThreadContext != null) {
                currentThreadContext.Add(expr);
            }
        }
        
    }//XPRBexprContext
}//namespace BCL
