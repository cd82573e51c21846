-- Stand-in for SQL Server for this project's tests and start: compat functions and operators that the
-- stand-in creates (idempotently) in PostgreSQL at start, for the T-SQL forms EF6 and the code send.
CREATE SCHEMA IF NOT EXISTS dbo;

-- LEN(x): length without trailing blanks.
CREATE OR REPLACE FUNCTION public.len(text) RETURNS integer
    LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1))';

-- CHARINDEX(needle, haystack [, start]): 1-based position, 0 when not found.
CREATE OR REPLACE FUNCTION public.charindex(text, text) RETURNS integer
    LANGUAGE sql IMMUTABLE AS 'SELECT strpos($2, $1)';
CREATE OR REPLACE FUNCTION public.charindex(text, text, integer) RETURNS integer
    LANGUAGE sql IMMUTABLE AS
    'SELECT CASE WHEN strpos(substr($2, greatest($3, 1)), $1) = 0 THEN 0
                 ELSE strpos(substr($2, greatest($3, 1)), $1) + greatest($3, 1) - 1 END';

-- GETDATE()
CREATE OR REPLACE FUNCTION public.getdate() RETURNS timestamp
    LANGUAGE sql STABLE AS 'SELECT localtimestamp';

-- bit compared with 1/0 (EF writes [flag] = 1).
CREATE OR REPLACE FUNCTION public.tsql_bool_eq_int(boolean, integer) RETURNS boolean
    LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE OR REPLACE FUNCTION public.tsql_int_eq_bool(integer, boolean) RETURNS boolean
    LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) = $2';

DO $$
BEGIN
    -- string concatenation with '+'
    IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
        CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
    END IF;
    IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '=' AND oprleft = 'boolean'::regtype AND oprright = 'integer'::regtype) THEN
        CREATE OPERATOR public.= (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = public.tsql_bool_eq_int);
        CREATE OPERATOR public.= (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = public.tsql_int_eq_bool);
    END IF;
END
$$;
