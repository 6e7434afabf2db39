-- Tables of the example project: the history database and the table that DB recovery fills.
create table if not exists history (id serial primary key, item text not null, value double precision, at timestamp not null default now());
insert into history (item, value) select 'Source', 42 where not exists (select 1 from history);
create table if not exists recovered (id integer not null, name text, value double precision);
