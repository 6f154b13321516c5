/* Not Promela: the assignment has no value, so spin stops at its syntax. */
active proctype P() { byte x; x = ; }
